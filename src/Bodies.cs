/*
 * Turns the viewfinder into one of the cinema camera bodies in All, drawn with Unity's
 * immediate-mode GUI from the mod's settings. Setup finds or creates those settings and hooks
 * Picked and Rebalance to their changes. Picked pulls the other settings onto the chosen body's
 * steps, and Rebalance turns white balance and tint into the gains read through Gains. On each
 * repaint Draw takes one Shown snapshot, draws that maker's layout and records every clickable
 * reading in hots. OnGUI then tests left clicks against hots and opens a list that Options fills
 * and Pick applies. Polling and metering run only while Draw keeps drawing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Keystone;
using UnityEngine;
using Object = UnityEngine.Object;

namespace CineCamera
{
    // This turns the instrument cameras into the real ones. Each is laid out as that
    // camera's own viewfinder page, works in that camera's units, and its lens sees as
    // its own sensor.
    [KSPAddon(KSPAddon.Startup.Flight, false)]
    public sealed class Bodies : MonoBehaviour
    {
        // ISO in third stops; From() takes them from a camera's lowest
        static readonly float[] Thirds = { 100, 125, 160, 200, 250, 320, 400, 500, 640,
            800, 1000, 1250, 1600, 2000, 2500, 3200, 4000, 5000, 6400 };

        /// <summary>
        /// Exposure-index steps in the order the EI list shows them. Each body's Speeds points at
        /// one of these arrays or at a From() slice of Thirds, and Options turns each entry into
        /// one row.
        /// </summary>
        static readonly float[] ArriEi = { 160, 200, 250, 320, 400, 500, 640, 800, 1000, 1280, 1600, 2000, 2560, 3200 };
        /// <summary>
        /// The same steps carried on to 6400; only the first body in All uses it.
        /// </summary>
        static readonly float[] ArriEi35 = { 160, 200, 250, 320, 400, 500, 640, 800, 1000, 1280, 1600, 2000, 2560, 3200, 4000, 5120, 6400 };
        /// <summary>
        /// ISO steps used by every Maker.Red body in All.
        /// </summary>
        static readonly float[] RedIso = { 250, 320, 400, 500, 640, 800, 1000, 1280, 1600, 2000, 2560, 3200, 4000, 5120, 6400 };
        static readonly float[] ArriNd = { 0, 2, 4, 6 };     // its NDs: clear, 0.6, 1.2, 1.8
        /// <summary>
        /// Like ArriNd but with 7 stops as its last step; NdSaid shows stops at 0.3 density each,
        /// so 7 reads 2.1.
        /// </summary>
        static readonly float[] ArriNdMini = { 0, 2, 4, 7 };
        /// <summary>
        /// One-stop ND steps from clear to 8, used by the two Maker.Venice bodies.
        /// </summary>
        static readonly float[] VeniceNd = { 0, 1, 2, 3, 4, 5, 6, 7, 8 };
        /// <summary>
        /// ND stops for the bodies that point here. When Picked snaps a current value of 1 onto
        /// this list it gets 0, because Nearest keeps the earlier of two equal distances.
        /// </summary>
        static readonly float[] VariableNd = { 0, 2, 3, 4, 5, 6, 7 };
        /// <summary>
        /// Clear plus two, four and six stops, shared by bodies of several makers.
        /// </summary>
        static readonly float[] TwoFourSix = { 0, 2, 4, 6 };
        /// <summary>
        /// Clear and five even steps up to 10 stops; NdSaid prints them for Maker.Canon as "ND 4
        /// stops" and so on.
        /// </summary>
        static readonly float[] CanonNd = { 0, 2, 4, 6, 8, 10 };

        /// <summary>
        /// The selectable bodies. The body setting's value is an index into this array plus one,
        /// with 0 meaning the plain viewfinder. KeyFor builds each body's stored format key from
        /// Name, so reordering, inserting or renaming entries changes what saved settings point at.
        /// Second stays 0 where a body has no second base. Nd null gives no ND list: Options then
        /// offers no ND rows, the Arri layout shows a nonzero ND as external, and the SonyFx, Red,
        /// Blackmagic and Canon layouts leave ND out.
        /// </summary>
        static readonly Body[] All =
        {
            new Body { Name = "ARRI ALEXA 35", Maker = Maker.Arri, Curve = 2, Codec = "ARRIRAW",
                Base = 800, Speeds = ArriEi35, Nd = ArriNd, Fastest = 120, DataRate = 290,
                Formats = F("4.6K 3:2 Open Gate", 27.99f, "4.6K 16:9", 27.99f, "4K 16:9", 24.88f) },
            new Body { Name = "ARRI ALEXA Mini LF", Maker = Maker.Arri, Curve = 1, Codec = "ARRIRAW",
                Base = 800, Speeds = ArriEi, Nd = ArriNd, Fastest = 60, DataRate = 330,
                Formats = F("4.5K LF 3:2 Open Gate", 36.70f, "3.8K LF 16:9 UHD", 31.68f) },
            new Body { Name = "ARRI ALEXA Mini", Maker = Maker.Arri, Curve = 1, Codec = "ARRIRAW",
                Base = 800, Speeds = ArriEi, Nd = ArriNdMini, Fastest = 200, DataRate = 170,
                Formats = F("3.4K 3:2 Open Gate", 28.25f, "3.2K 16:9", 26.4f, "HD 16:9", 23.76f) },
            new Body { Name = "ARRI AMIRA", Maker = Maker.Arri, Curve = 1, Codec = "ProRes 4444",
                Base = 800, Speeds = ArriEi, Nd = ArriNdMini, Fastest = 200, DataRate = 110,
                Formats = F("3.2K 16:9", 26.4f, "HD 16:9", 23.76f) },
            new Body { Name = "ARRI ALEXA 65", Maker = Maker.Arri, Curve = 1, Codec = "ARRIRAW",
                Base = 800, Speeds = ArriEi, Nd = null, Fastest = 60, DataRate = 790,
                Formats = F("6.5K Open Gate", 54.12f) },

            new Body { Name = "Sony VENICE 2 8K", Maker = Maker.Venice, Curve = 3, Codec = "X-OCN ST",
                Base = 800, Second = 3200, Speeds = From(200), Nd = VeniceNd, Fastest = 60, DataRate = 240,
                Formats = F("8.6K 3:2", 35.9f, "8.2K 17:9", 34f, "5.8K 17:9", 24.1f) },
            new Body { Name = "Sony VENICE 2 6K", Maker = Maker.Venice, Curve = 3, Codec = "X-OCN ST",
                Base = 500, Second = 2500, Speeds = From(125), Nd = VeniceNd, Fastest = 60, DataRate = 150,
                Formats = F("6K 3:2", 36.2f, "4K 17:9", 24.3f) },
            new Body { Name = "Sony BURANO", Maker = Maker.SonyFx, Curve = 3, Codec = "X-OCN LT",
                Base = 800, Second = 3200, Speeds = From(200), Nd = VariableNd, Fastest = 60, DataRate = 120,
                Formats = F("8.6K 3:2", 35.9f, "8.2K 17:9", 34f, "5.8K 17:9", 24.1f) },
            new Body { Name = "Sony FX9", Maker = Maker.SonyFx, Curve = 3, Codec = "XAVC-I",
                Base = 800, Second = 4000, Speeds = From(200), Nd = VariableNd, Fastest = 60, DataRate = 75,
                Formats = F("FF 6K", 35.7f, "S35 4K", 24.6f) },
            new Body { Name = "Sony FX6", Maker = Maker.SonyFx, Curve = 3, Codec = "XAVC-I",
                Base = 800, Second = 12800, Speeds = From(200), Nd = VariableNd, Fastest = 120, DataRate = 75,
                Formats = F("FF 4K", 35.6f, "S35", 23.7f) },
            new Body { Name = "Sony FX3", Maker = Maker.SonyFx, Curve = 3, Codec = "XAVC S-I",
                Base = 800, Second = 12800, Speeds = From(100), Nd = null, Fastest = 120, DataRate = 75,
                Formats = F("FF 4K", 35.6f, "APS-C", 23.5f) },
            new Body { Name = "Sony FX30", Maker = Maker.SonyFx, Curve = 3, Codec = "XAVC S-I",
                Base = 800, Second = 2500, Speeds = From(100), Nd = null, Fastest = 120, DataRate = 75,
                Formats = F("APS-C 4K", 23.3f) },

            new Body { Name = "RED V-RAPTOR [X] 8K VV", Maker = Maker.Red, Curve = 6, Codec = "R3D HQ",
                Base = 800, Speeds = RedIso, Nd = null, Fastest = 120, DataRate = 280,
                Formats = F("8K VV 17:9", 40.96f, "6K 17:9", 30.72f, "4K 17:9", 20.48f) },
            new Body { Name = "RED V-RAPTOR XL [X] 8K VV", Maker = Maker.Red, Curve = 6, Codec = "R3D HQ",
                Base = 800, Speeds = RedIso, Nd = VariableNd, Fastest = 120, DataRate = 280,
                Formats = F("8K VV 17:9", 40.96f, "6K 17:9", 30.72f, "4K 17:9", 20.48f) },
            new Body { Name = "RED V-RAPTOR 8K S35", Maker = Maker.Red, Curve = 6, Codec = "R3D HQ",
                Base = 800, Speeds = RedIso, Nd = null, Fastest = 120, DataRate = 280,
                Formats = F("8K 17:9", 26.21f, "6K 17:9", 19.66f, "4K 17:9", 13.11f) },
            new Body { Name = "RED KOMODO-X 6K S35", Maker = Maker.Red, Curve = 6, Codec = "R3D HQ",
                Base = 800, Speeds = RedIso, Nd = null, Fastest = 80, DataRate = 160,
                Formats = F("6K 17:9", 27.03f, "4K 17:9", 18.02f) },
            new Body { Name = "RED KOMODO 6K S35", Maker = Maker.Red, Curve = 6, Codec = "R3D HQ",
                Base = 800, Speeds = RedIso, Nd = null, Fastest = 40, DataRate = 160,
                Formats = F("6K 17:9", 27.03f, "4K 17:9", 18.02f) },

            new Body { Name = "Blackmagic URSA Cine 12K LF", Maker = Maker.Blackmagic, Curve = 7, Codec = "BRAW 5:1",
                Base = 800, Speeds = From(200), Nd = TwoFourSix, Fastest = 60, DataRate = 450,
                Formats = F("12K 3:2 Open Gate", 35.64f, "9K Super 35", 26.73f) },
            new Body { Name = "Blackmagic URSA Mini Pro 12K", Maker = Maker.Blackmagic, Curve = 7, Codec = "BRAW 8:1",
                Base = 800, Speeds = From(200), Nd = TwoFourSix, Fastest = 60, DataRate = 240,
                Formats = F("12K 17:9", 27.03f, "6K Super 16", 13.51f) },
            new Body { Name = "Blackmagic PYXIS 6K", Maker = Maker.Blackmagic, Curve = 7, Codec = "BRAW 5:1",
                Base = 400, Second = 3200, Speeds = From(100), Nd = null, Fastest = 36, DataRate = 160,
                Formats = F("6K 3:2 Open Gate", 36.00f, "4K DCI", 24.2f) },
            new Body { Name = "Blackmagic Cinema Camera 6K", Maker = Maker.Blackmagic, Curve = 7, Codec = "BRAW 5:1",
                Base = 400, Second = 3200, Speeds = From(100), Nd = null, Fastest = 36, DataRate = 160,
                Formats = F("6K 3:2 Open Gate", 36.00f, "4K DCI", 24.2f) },
            new Body { Name = "Blackmagic Pocket Cinema Camera 6K Pro", Maker = Maker.Blackmagic, Curve = 7, Codec = "BRAW 5:1",
                Base = 400, Second = 3200, Speeds = From(100), Nd = TwoFourSix, Fastest = 60, DataRate = 120,
                Formats = F("6K 16:9", 23.1f) },
            new Body { Name = "Blackmagic Pocket Cinema Camera 4K", Maker = Maker.Blackmagic, Curve = 7, Codec = "BRAW 5:1",
                Base = 400, Second = 3200, Speeds = From(100), Nd = null, Fastest = 60, DataRate = 60,
                Formats = F("4K DCI", 18.96f) },

            new Body { Name = "Canon EOS C400", Maker = Maker.Canon, Curve = 9, Codec = "Cinema RAW Light",
                Base = 800, Second = 3200, Speeds = From(200), Nd = CanonNd, Fastest = 60, DataRate = 260,
                Formats = F("6000x3164", 36f, "4096x2160 S35", 24.6f) },
            new Body { Name = "Canon EOS C80", Maker = Maker.Canon, Curve = 9, Codec = "XF-AVC",
                Base = 800, Second = 3200, Speeds = From(200), Nd = CanonNd, Fastest = 60, DataRate = 100,
                Formats = F("6000x3164", 36f, "4096x2160 S35", 24.6f) },
            new Body { Name = "Canon EOS C500 Mark II", Maker = Maker.Canon, Curve = 9, Codec = "Cinema RAW Light",
                Base = 800, Speeds = From(200), Nd = CanonNd, Fastest = 60, DataRate = 260,
                Formats = F("5952x3140", 38.1f, "4096x2160 S35", 26.2f) },
            new Body { Name = "Canon EOS C300 Mark III", Maker = Maker.Canon, Curve = 9, Codec = "XF-AVC",
                Base = 800, Speeds = From(200), Nd = CanonNd, Fastest = 120, DataRate = 100,
                Formats = F("4096x2160", 26.2f, "3840x2160", 24.6f) },
            new Body { Name = "Canon EOS C70", Maker = Maker.Canon, Curve = 5, Codec = "XF-AVC",
                Base = 800, Speeds = From(200), Nd = CanonNd, Fastest = 120, DataRate = 100,
                Formats = F("4096x2160", 26.2f, "3840x2160", 24.6f) },
            new Body { Name = "Canon EOS R5 C", Maker = Maker.Canon, Curve = 5, Codec = "Cinema RAW Light",
                Base = 800, Second = 3200, Speeds = From(100), Nd = null, Fastest = 60, DataRate = 330,
                Formats = F("8192x4320", 36f, "5952x3140 S35", 22.5f) },

            new Body { Name = "Panasonic VariCam 35", Maker = Maker.Panasonic, Curve = 4, Codec = "AVC-I 4:4:4",
                Base = 800, Second = 5000, Speeds = From(200), Nd = TwoFourSix, Fastest = 120, DataRate = 130,
                Formats = F("4096 x 2160", 24.58f, "3840 x 2160", 23.04f) },
            new Body { Name = "Panasonic VariCam LT", Maker = Maker.Panasonic, Curve = 4, Codec = "AVC-I 4:2:2",
                Base = 800, Second = 5000, Speeds = From(200), Nd = TwoFourSix, Fastest = 60, DataRate = 65,
                Formats = F("4096 x 2160", 24.58f, "3840 x 2160", 23.04f) },
            new Body { Name = "Panasonic AU-EVA1", Maker = Maker.Panasonic, Curve = 4, Codec = "MOV-422L",
                Base = 800, Second = 2500, Speeds = From(200), Nd = TwoFourSix, Fastest = 60, DataRate = 50,
                Formats = F("4096 x 2160", 24.6f, "3840 x 2160", 23.06f) },
            new Body { Name = "Panasonic LUMIX S5II", Maker = Maker.Lumix, Curve = 4, Codec = "422/10-L",
                Base = 640, Second = 4000, Speeds = From(640), Nd = null, Fastest = 30, DataRate = 18.75f,
                Formats = FC("6K FULL", 35.6f, "420/10-L", 25f, "C4K FULL", 35.6f, "422/10-L", 18.75f, "4K FULL", 35.6f, "422/10-L", 18.75f, "C4K APS-C", 24.5f, "422/10-L", 18.75f) },
            new Body { Name = "Panasonic LUMIX S5IIX", Maker = Maker.Lumix, Curve = 4, Codec = "422/10-I",
                Base = 640, Second = 4000, Speeds = From(640), Nd = null, Fastest = 30, DataRate = 50,
                Formats = FC("6K FULL", 35.6f, "420/10-L", 25f, "5.8K FULL", 35.6f, "422 HQ", 200f, "C4K FULL", 35.6f, "422/10-I", 50f, "4K FULL", 35.6f, "422/10-I", 50f, "C4K APS-C", 24.5f, "422/10-I", 50f) },
            new Body { Name = "Panasonic LUMIX S9", Maker = Maker.Lumix, Curve = 4, Codec = "422/10-L",
                Base = 640, Second = 4000, Speeds = From(640), Nd = null, Fastest = 30, DataRate = 18.75f,
                Formats = FC("6K FULL", 35.6f, "420/10-L", 25f, "C4K FULL", 35.6f, "422/10-L", 18.75f, "4K FULL", 35.6f, "422/10-L", 18.75f, "C4K APS-C", 24.5f, "422/10-L", 18.75f) },
            new Body { Name = "Panasonic LUMIX S1II", Maker = Maker.Lumix, Curve = 4, Codec = "RAW HQ",
                Base = 640, Second = 5000, Speeds = From(640), Nd = null, Fastest = 30, DataRate = 425,
                Formats = FC("6K FULL", 35.6f, "420/10-L", 25f, "5.8K P/P", 34.2f, "RAW HQ", 425f, "C4K FULL", 35.6f, "422/10-I", 50f, "4K FULL", 35.6f, "422/10-I", 50f) },
            new Body { Name = "Panasonic LUMIX S1IIE", Maker = Maker.Lumix, Curve = 4, Codec = "RAW HQ",
                Base = 640, Second = 4000, Speeds = From(640), Nd = null, Fastest = 30, DataRate = 425,
                Formats = FC("6K FULL", 35.6f, "420/10-L", 25f, "5.8K P/P", 34.3f, "RAW HQ", 425f, "C4K FULL", 35.6f, "422/10-I", 50f, "4K FULL", 35.6f, "422/10-I", 50f, "C4K APS-C", 24.5f, "422/10-I", 50f) },
            new Body { Name = "Panasonic LUMIX S5", Maker = Maker.Lumix, Curve = 4, Codec = "422/10-L",
                Base = 640, Second = 4000, Speeds = From(640), Nd = null, Fastest = 30, DataRate = 18.75f,
                Formats = FC("C4K FULL", 35.6f, "422/10-L", 18.75f, "4K FULL", 35.6f, "422/10-L", 18.75f, "4K APS-C", 24.5f, "422/10-L", 18.75f) },
            new Body { Name = "Panasonic LUMIX S1H", Maker = Maker.Lumix, Curve = 4, Codec = "422/10-I",
                Base = 640, Second = 4000, Speeds = From(640), Nd = null, Fastest = 30, DataRate = 50,
                Formats = FC("6K FULL", 35.6f, "420/10-L", 25f, "5.9K FULL", 35.6f, "420/10-L", 25f, "C4K FULL", 35.6f, "422/10-I", 50f, "4K FULL", 35.6f, "422/10-I", 50f, "C4K S35", 24.5f, "422/10-I", 50f) },

            new Body { Name = "Fujifilm GFX100 II", Maker = Maker.Fujifilm, Curve = 10, Codec = "ProRes 422 HQ",
                Base = 1250, Speeds = From(1250), Nd = null, Fastest = 60, DataRate = 90,
                Formats = F("GF 4K", 43.8f, "35mm 8K", 35.9f) },
            new Body { Name = "Fujifilm X-H2S", Maker = Maker.Fujifilm, Curve = 10, Codec = "ProRes 422 HQ",
                Base = 1250, Speeds = From(1250), Nd = null, Fastest = 120, DataRate = 70,
                Formats = F("6.2K", 23.5f, "4K HQ", 23.5f, "4K 120P", 18.2f) },
            new Body { Name = "Fujifilm X-H2", Maker = Maker.Fujifilm, Curve = 10, Codec = "ProRes 422 HQ",
                Base = 1250, Speeds = From(1250), Nd = null, Fastest = 60, DataRate = 70,
                Formats = F("8K", 23.5f, "4K HQ", 23.5f) },
            new Body { Name = "Fujifilm X-T5", Maker = Maker.Fujifilm, Curve = 10, Codec = "ALL-Intra",
                Base = 1250, Speeds = From(1250), Nd = null, Fastest = 60, DataRate = 45,
                Formats = F("6.2K", 23.5f, "4K HQ", 23.5f) },

            new Body { Name = "Nikon Z9", Maker = Maker.Nikon, Curve = 11, Codec = "N-RAW",
                Base = 800, Speeds = From(200), Nd = null, Fastest = 60, DataRate = 290,
                Formats = F("FX 8K", 35.9f, "FX 4K", 35.9f, "DX 4K", 23.5f) },
            new Body { Name = "Nikon Z8", Maker = Maker.Nikon, Curve = 11, Codec = "N-RAW",
                Base = 800, Speeds = From(200), Nd = null, Fastest = 60, DataRate = 290,
                Formats = F("FX 8K", 35.9f, "FX 4K", 35.9f, "DX 4K", 23.5f) },
            new Body { Name = "Nikon Z6III", Maker = Maker.Nikon, Curve = 11, Codec = "N-RAW",
                Base = 800, Second = 6400, Speeds = From(200), Nd = null, Fastest = 60, DataRate = 190,
                Formats = F("FX 6K", 35.9f, "DX 4K", 23.5f) },
        };

        /// <summary>
        /// One recording format of a body. Picker lists formats by Name, FormatOf picks the one
        /// that was kept, and High() turns Wide into a sensor height.
        /// </summary>
        sealed class Format
        {
            /// <summary>
            /// Shown on screen and stored through mod.Keep. FormatOf returns the first format with
            /// the kept name, so two formats sharing a name can't both be chosen.
            /// </summary>
            public readonly string Name;
            public readonly float Wide;        // its sensor's width, for the game's lens to cover
            public readonly string Codec;       // the codec that records it, where it differs from the camera's
            public readonly float DataRate;    // MB/s, where it differs from the camera's

            /// <summary>
            /// The defaults, null codec and zero rate, are the values Shown.Writes and
            /// Shown.WritesAt read as "use the body's own".
            /// </summary>
            public Format(string name, float wide, string codec = null, float dataRate = 0)
            { Name = name; Wide = wide; Codec = codec; DataRate = dataRate; }
        }

        /// <summary>
        /// Builds formats from alternating name and width arguments: F("A", 36f, "B", 24f) gives
        /// two formats. Widths go through Convert.ToSingle, so int or double literals work as well
        /// as floats. The integer halving drops a trailing odd argument, and a non-string in a name
        /// slot throws on the cast.
        /// </summary>
        static Format[] F(params object[] pairs)
        {
            var f = new Format[pairs.Length / 2];
            for (int i = 0; i < f.Length; i++)
                f[i] = new Format((string)pairs[2 * i], Convert.ToSingle(pairs[2 * i + 1], CultureInfo.InvariantCulture));
            return f;
        }

        /// <summary>
        /// Like F, but in groups of four: name, width, codec, data rate. A group ending in a codec
        /// and 425f gives that format its own Writes and WritesAt, different from the body's.
        /// </summary>
        static Format[] FC(params object[] fours)
        {
            var f = new Format[fours.Length / 4];
            for (int i = 0; i < f.Length; i++)
                f[i] = new Format((string)fours[4 * i], Convert.ToSingle(fours[4 * i + 1], CultureInfo.InvariantCulture),
                    (string)fours[4 * i + 2], Convert.ToSingle(fours[4 * i + 3], CultureInfo.InvariantCulture));
            return f;
        }

        /// <summary>
        /// Every third-stop ISO at or above least, in ascending order. From(200) gives 200, 250,
        /// 320 … 6400, and From(640) gives 640 … 6400. A value that isn't in Thirds starts at the
        /// next step up, so From(300) starts at 320.
        /// </summary>
        static float[] From(float least) => Array.FindAll(Thirds, v => v >= least);

        /// <summary>
        /// The shutter-speed list for makers set by speed: Maker.Lumix gets LumixSpeeds, and every
        /// other maker gets FxSpeeds.
        /// </summary>
        static float[] SpeedsOf(Maker m) => m == Maker.Lumix ? LumixSpeeds : FxSpeeds;

        /// <summary>
        /// Frame rates the rate setting chooses among. The setting's value is an index into this
        /// array and into RateNames, so both arrays must keep the same length and order. Index 1
        /// (24) is the default wherever the setting is missing.
        /// </summary>
        static readonly float[] Rates = { 23.976f, 24, 25, 29.97f, 30, 48, 50, 59.94f, 60, 96, 100, 120 };
        static readonly string[] RateNames = { "23.976", "24", "25", "29.97", "30", "48", "50", "59.94", "60", "96", "100", "120" };
        /// <summary>
        /// Shutter angles offered to makers set by angle, in degrees; AnglesOf maps Maker.Arri and
        /// Maker.Panasonic here. ShutterSaid snaps a computed angle to an entry within 0.6% of it.
        /// </summary>
        static readonly float[] ArriAngles = { 11.2f, 22.5f, 45, 90, 144, 172.8f, 180, 270, 358 };
        /// <summary>
        /// The list AnglesOf returns for any angle-set maker it doesn't name, such as Maker.Venice
        /// and Maker.Red.
        /// </summary>
        static readonly float[] SonyAngles = { 11.25f, 22.5f, 45, 90, 144, 172.8f, 180, 216, 270, 360 };
        /// <summary>
        /// Angles for Maker.Blackmagic, including finer steps between 45° and 180°.
        /// </summary>
        static readonly float[] BmdAngles = { 11.2f, 22.5f, 45, 60, 72, 90, 120, 144, 172.8f, 180, 216, 270, 360 };
        /// <summary>
        /// Angles for Maker.Canon; ShutterSaid and Options print these with two decimals.
        /// </summary>
        static readonly float[] CanonAngles = { 11.25f, 15, 22.5f, 30, 45, 60, 90, 120, 172.8f, 180, 240, 360 };
        // shutter speeds, as 1/x, for the cameras that are set by speed
        static readonly float[] FxSpeeds = { 24, 25, 30, 48, 50, 60, 96, 100, 120, 125, 250, 500, 1000, 2000 };
        static readonly float[] LumixSpeeds = { 25, 30, 48, 50, 60, 96, 100, 120, 125, 250, 500, 1000, 2000 };  // it has no 24
        /// <summary>
        /// Iris stops in third-stop steps, offered to every maker. Pick writes the chosen stop
        /// straight into the stop setting.
        /// </summary>
        static readonly float[] Stops = { 1.4f, 1.6f, 1.8f, 2f, 2.2f, 2.5f, 2.8f, 3.2f, 3.5f, 4, 4.5f, 5, 5.6f,
            6.3f, 7.1f, 8, 9, 10, 11, 13, 14, 16, 18, 20, 22 };
        /// <summary>
        /// White-balance presets in kelvin for the list. The slider spans 2000–11000 K, so a row is
        /// marked only when the rounded setting equals one of these.
        /// </summary>
        static readonly float[] Kelvins = { 2800, 3200, 3600, 4300, 5000, 5600, 6500, 7500, 9000 };
        /// <summary>
        /// Tint presets. Options matches the tint rounded to tenths, so 2.04 marks the 2 row and
        /// 2.3 marks none.
        /// </summary>
        static readonly float[] Tints = { -4, -3, -2, -1, 0, 1, 2, 3, 4 };

        /// <summary>
        /// Settings found or created by Setup. Any of them may stay null, and every reader checks
        /// for null and falls back to a default.
        /// </summary>
        static Choice body, rate, tool, finder, focusMode;
        static Slider balance, tint, zebra, shutter, speed, filter, stop, focal, hand;
        static Toggle peaking;
        /// <summary>
        /// The mod looked up by name in Setup. When it is null, Setup returns early and FormatOf
        /// uses each body's first format.
        /// </summary>
        static Mod mod;

        /// <summary>
        /// The body setting whose Changed events were last hooked. Comparing it with body keeps the
        /// handlers from being added twice when Setup runs again on the same settings.
        /// </summary>
        static Setting hooked;
        /// <summary>
        /// Channel multipliers from Rebalance, read through Gains. w is 0 when no correction
        /// applies and 1 when one does.
        /// </summary>
        static Vector4 gains = new Vector4(1, 1, 1, 0);
        /// <summary>
        /// The live instance, set in Start and cleared in OnDestroy, through which the static
        /// drawing code reaches the meter. While it is null, histograms, waveforms and readings
        /// draw empty.
        /// </summary>
        static Bodies running;

        /// <summary>
        /// Frame of Draw's last repaint. Starting at -100 keeps polling, metering and clicks off
        /// until the first draw, and a draw more than three frames old counts as not drawn.
        /// </summary>
        static int drawnAt = -100;
        /// <summary>
        /// The next unscaled times at which Update polls the charge and the free drive space.
        /// </summary>
        float chargeAt, freeAt;
        /// <summary>
        /// Vessel charge as a 0–1 share, or -1 with no vessel or no capacity; the screens show DC
        /// in that case.
        /// </summary>
        static float charge = -1;
        /// <summary>
        /// Free bytes on the game's drive, written by a pool thread. It is -1 until measured and
        /// after a failure.
        /// </summary>
        static double free = -1;
        /// <summary>
        /// Set before a free-space job is queued and cleared by that job, so only one job runs at a
        /// time. It is volatile because the pool thread writes it.
        /// </summary>
        static volatile bool asking;

        /// <summary>
        /// Clickable rectangles from the latest repaint, each paired with the value it opens; OnGUI
        /// tests mouse clicks against them.
        /// </summary>
        static readonly List<Hot> hots = new List<Hot>();
        /// <summary>
        /// Screen rectangles of the open list's rows in option order, so a row's index is also the
        /// option index Pick receives.
        /// </summary>
        static readonly List<Rect> rows = new List<Rect>();
        /// <summary>
        /// Which value's list is open, or None. Value underlines the reading that owns the open
        /// list.
        /// </summary>
        static What open = What.None;
        /// <summary>
        /// openFrom is the rectangle of the clicked reading, which Picker places the list beside;
        /// pickerBox is where the list was drawn.
        /// </summary>
        static Rect openFrom, pickerBox;

        /// <summary>
        /// A 1×1 white texture tinted to draw boxes, and a 32×32 soft disc for dots; Ready creates
        /// both when they are needed.
        /// </summary>
        static Texture2D white, round;
        /// <summary>
        /// One label style shared by all text; Style resets its size and weight on every call.
        /// </summary>
        static GUIStyle style;

        /// <summary>
        /// Shared text and status colours. RecRed marks recording and low charge; Amber marks a
        /// tool that is on, unsharp focus or an out-of-range meter reading.
        /// </summary>
        static readonly Color White = new Color(1, 1, 1, 1);
        static readonly Color Dim = new Color(0.62f, 0.62f, 0.62f, 1);
        static readonly Color Green = new Color(0.3f, 0.85f, 0.35f, 1);
        static readonly Color RecRed = new Color(0.95f, 0.15f, 0.12f, 1);
        static readonly Color Orange = new Color(1, 0.6f, 0.15f, 1);
        static readonly Color Amber = new Color(1, 0.78f, 0.2f, 1);

        /// <summary>
        /// The texture the waveform is drawn into, and the meter read count it was last filled
        /// from; -1 forces a refill.
        /// </summary>
        static Texture2D wave;
        static int waveRead = -1;

        /// <summary>
        /// The open list's labels and the values Pick writes. Add keeps the two lists parallel, and
        /// Options refills them on every repaint.
        /// </summary>
        static readonly List<string> optionNames = new List<string>();
        static readonly List<float> optionValues = new List<float>();

        /// <summary>
        /// When set, OnGUI draws the chosen body full-screen itself and LateUpdate doesn't close an
        /// open list.
        /// </summary>
        static bool testing;

        /// <summary>
        /// This instance's meter. LateUpdate feeds it the flight camera while the screen is drawn
        /// and turns it off otherwise.
        /// </summary>
        readonly Meter scope = new Meter();

        /// <summary>
        /// Windows call that reports free space on the volume holding a path; Room uses only the
        /// free-to-caller count.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceEx", CharSet = CharSet.Unicode)]
        static extern bool GetDiskFreeSpaceEx(string directory, out ulong freeToCaller, out ulong size, out ulong totalFree);

        /// <summary>
        /// Finds this screen's settings in the mod, creates any that are missing, and hooks the
        /// change handlers. It runs from Awake, so it repeats for each new instance. Luts.Setup
        /// comes first because Picked and the screens read the Luts settings.
        /// </summary>
        internal static void Setup()
        {
            Luts.Setup();
            mod = Kit.Find("Cinema Camera");
            if (mod == null) return;

            // Matches each existing setting by key. An as cast leaves the field null when the
            // setting under that key is of another type.
            foreach (var s in mod.Settings)
            {
                switch (s.Key)
                {
                    case "shutter": shutter = s as Slider; break;
                    case "iso": speed = s as Slider; break;
                    case "filter": filter = s as Slider; break;
                    case "stop": stop = s as Slider; break;
                    case "focal": focal = s as Slider; break;
                    case "hand": hand = s as Slider; break;
                    case "finder": finder = s as Choice; break;
                    case "focus": focusMode = s as Choice; break;
                    case "body": body = s as Choice; break;
                    case "fps": rate = s as Choice; break;
                    case "wb": balance = s as Slider; break;
                    case "tint": tint = s as Slider; break;
                    case "tool": tool = s as Choice; break;
                    case "zebra": zebra = s as Slider; break;
                    case "peaking": peaking = s as Toggle; break;
                }
            }

            // With no body setting, the body, rate, white balance, tint, tool and zebra settings
            // are all created here together; peaking has its own check below.
            if (body == null)
            {
                // Option 0 is the plain viewfinder and option i+1 is All[i], the mapping Chosen
                // reads back.
                var list = new string[All.Length + 1];
                list[0] = "Cinema Camera's own";
                for (int i = 0; i < All.Length; i++) list[i + 1] = All[i].Name;
                // Default 0 keeps the plain viewfinder until a body is picked.
                body = mod.Choice("body", "Camera", 0, list,
                    "A real cinema camera: its viewfinder becomes that camera's screen, laid out and worded as its maker's, and its lens sees as on that camera's sensor. Click a value on its screen (the frame rate, shutter, EI or ISO, ND, iris, white balance, format, LUT, false colour or zebras) to set it from the steps the camera offers. Picking one sets its log, its monitoring LUT and its own exposure index. Cinema Camera's own: the viewfinder as it was.");

                // Default index 1 selects 24 in Rates; the labels come from RateNames, so the
                // stored value is an index, not a frame rate.
                rate = mod.Choice("fps", "Frame rate", 1, RateNames,
                    "The camera's frame rate: what its shutter angle is worked out at (180° at 24 frames a second is 1/48 s), and what its timecode counts in.");

                // Default 5600 K is the neutral point in Rebalance, so a new setting applies no
                // correction.
                balance = mod.Slider("wb", "White balance", 5600, 2000, 11000, " K", 0,
                    "What colour of light the camera takes as white. The game's own light is daylight, 5600 K: set lower (tungsten, 3200 K) it comes out blue, higher, warm. Laid on by the picture's look, while the camera is on.");
                // Default 0 with one decimal; Rebalance treats anything within 0.05 of zero as no
                // tint.
                tint = mod.Slider("tint", "Tint", 0, -10, 10, "", 1,
                    "Green (-) or magenta (+), as a camera's tint or CC.");

                // Option values 0, 1 and 2 are what Options and Pick use. The Tool property turns
                // 2 into mode 4 and 1 into the body's false-colour mode.
                tool = mod.Choice("tool", "Exposure tool", 0, new[] { "none", "false colour", "zebras" },
                    "False colour: the picture in grey, with the camera maker's colours where it is too dark, at middle grey, at a stop over (skin), near clipping and clipped (ARRI's zones, RED's purple and red, Blackmagic's; cameras without one show zebras). Zebras: stripes where the picture is at or over the level below.");
                // Percent from 50 to 109. ZebraLevel divides by 100, so 109 gives 1.09, above full
                // white.
                zebra = mod.Slider("zebra", "Zebras from", 95, 50, 109, " %", 0,
                    "How bright the picture must be for the zebras' stripes.");
            }

            if (peaking == null)
                peaking = mod.Toggle("peaking", "Focus peaking", false,
                    "Edges that are in focus lit in a colour (the camera maker's: ARRI's and RED's red, Sony's, Canon's and Panasonic's white, Blackmagic's green), to see where the focus is.");

            // hooked once for each set of settings, so settings made anew are hooked again
            if (hooked != body)
            {
                hooked = body;
                body.Changed += Picked;
                balance.Changed += Rebalance;
                tint.Changed += Rebalance;
            }
            // Computes the gains now too, so they match the saved white balance and tint before
            // either setting changes.
            Rebalance();
        }

        /// <summary>
        /// The picked body, or null when the value is 0 or falls outside 1..All.Length.
        /// </summary>
        static Body Chosen => body != null && body.Value > 0 && body.Value <= All.Length ? All[body.Value - 1] : null;

        // Choosing a camera sets its recorded curve, its monitoring LUT at full strength
        // and its own exposure index, and brings the other settings to steps it offers.
        static void Picked()
        {
            // Runs on body.Changed. Picking 0 returns here and leaves the other settings as they
            // were.
            var b = Chosen;
            if (b == null) return;

            // Curve is passed unchanged as the recorded-curve setting's value; the screens compare
            // that value with fixed numbers to choose the log label they show.
            if (Luts.recorded != null) Luts.recorded.Value = b.Curve;

            if (Luts.lutChoice != null)
            {
                // Looks for the LUT option named after the curve plus " to Rec.709". A miss (-1)
                // leaves the LUT choice as it was, and so does index 0.
                string want = Luts.CurveName(b.Curve) + " to Rec.709";
                int i = Array.IndexOf(Luts.lutChoice.Options, want);
                if (i > 0) Luts.lutChoice.Value = i;
            }
            if (Luts.strength != null) Luts.strength.Value = 1;
            // Resets ISO/EI to the body's base, even when the current value is one of its Speeds.
            if (speed != null) speed.Value = b.Base;
            // Snaps ND to the closest step the body offers: 3 stops on ArriNdMini becomes 2, since
            // ties keep the earlier step. Bodies with no ND list keep the current ND.
            if (filter != null && b.Nd != null) filter.Value = Nearest(b.Nd, filter.Value);
            // a camera with no false colour of its own shows zebras instead
            if (tool != null && tool.Value == 1 && FalseColour(b) == 4) tool.Value = 2;

            // A speed-set maker's shutter moves to the nearest listed speed by ratio. An angle-set
            // body keeps its stored value, which ShutterSaid snaps when it is shown.
            if (shutter != null && shutter.Value > 0 && BySpeed(b.Maker))
                shutter.Value = NearestStop(SpeedsOf(b.Maker), shutter.Value);

            // keep the frame rate if this camera has it, otherwise take the nearest one it has
            if (rate != null && !RateHas(b, rate.Value))
            {
                // Scans every rate the body has for the one closest to the current rate, and ties
                // keep the lower index. 60 on a body whose Fastest is 36 becomes 30. On a
                // Maker.Lumix body, which has no 30 or 60, 60 becomes 29.97.
                int near = -1;
                for (int i = 0; i < Rates.Length; i++)
                    if (RateHas(b, i) && (near < 0
                        || Mathf.Abs(Rates[i] - Rates[Mathf.Clamp(rate.Value, 0, Rates.Length - 1)])
                           < Mathf.Abs(Rates[near] - Rates[Mathf.Clamp(rate.Value, 0, Rates.Length - 1)])))
                        near = i;
                // near stays -1 only when the body offers no rate at all, and then rate is left
                // alone.
                if (near >= 0) rate.Value = near;
            }
        }

        // nearest by ratio, as a stop is
        static float NearestStop(float[] steps, float v)
        {
            // Compares the absolute log of each ratio, so distance is measured in stops. For 40
            // among FxSpeeds, 48 (ln 1.2 ≈ 0.18) beats 30 (|ln 0.75| ≈ 0.29). Non-positive steps
            // are skipped, and steps[0] is the starting guess, so v must be positive.
            float near = steps[0];
            foreach (var s in steps)
                if (s > 0 && Mathf.Abs(Mathf.Log(s / v)) < Mathf.Abs(Mathf.Log(near / v))) near = s;
            return near;
        }

        /// <summary>
        /// True when i is in range, its rate is at most the body's Fastest (with 0.01 slack), and
        /// it isn't 30 or 60 on a Maker.Lumix body. Fastest 36 therefore allows 23.976 through 30
        /// but not 48.
        /// </summary>
        static bool RateHas(Body b, int i) => i >= 0 && i < Rates.Length && Rates[i] <= b.Fastest + 0.01f
            && !(b.Maker == Maker.Lumix && (Rates[i] == 30 || Rates[i] == 60));

        /// <summary>
        /// Nearest by plain difference, for linear steps such as ND stops; on a tie the earlier
        /// step wins.
        /// </summary>
        static float Nearest(float[] steps, float v)
        {
            float near = steps[0];
            foreach (var s in steps) if (Mathf.Abs(s - v) < Mathf.Abs(near - v)) near = s;
            return near;
        }

        /// <summary>
        /// Read by the picture code for white balance; Rebalance sets what each component holds.
        /// </summary>
        internal static Vector4 Gains => gains;

        /// <summary>
        /// Exposure overlay mode: 0 off, 4 zebras, or the body's FalseColour mode when false colour
        /// is chosen. That mode is 1–3, or 4 when the maker has none. With no body chosen, false
        /// colour gives mode 1.
        /// </summary>
        internal static int Tool => tool != null && tool.Value != 0
            ? (tool.Value == 2 ? 4 : FalseColour(Chosen)) : 0;

        /// <summary>
        /// Zebra threshold as a fraction, 0.95 when the setting is missing.
        /// </summary>
        internal static float ZebraLevel => zebra == null ? 0.95f : zebra.Value / 100;
        /// <summary>
        /// Peaking colour for the picture code: zero when peaking is off, otherwise the maker's
        /// colour with w = 1 as the on flag. With no body chosen, the Maker.Arri red is used.
        /// </summary>
        internal static Vector4 Peak
        {
            get
            {
                if (peaking == null || !peaking.Value) return Vector4.zero;
                var m = Chosen != null ? Chosen.Maker : Maker.Arri;
                Color c = m == Maker.Arri || m == Maker.Red || m == Maker.Fujifilm || m == Maker.Nikon ? new Color(1, 0.12f, 0.1f)
                        : m == Maker.Blackmagic ? new Color(0.2f, 1, 0.25f) : Color.white;
                return new Color(c.r, c.g, c.b, 1);
            }
        }

        /// <summary>
        /// Maps a maker to its false-colour mode: 1 for Maker.Arri and for no body, 2 for
        /// Maker.Red, 3 for Maker.Blackmagic, and 4 (zebras) for every other maker.
        /// </summary>
        static int FalseColour(Body b) => b == null || b.Maker == Maker.Arri ? 1
            : b.Maker == Maker.Red ? 2 : b.Maker == Maker.Blackmagic ? 3 : 4;

        // White balance and tint as gains on the three channels, scaled to keep the luminance.
        static void Rebalance()
        {
            // Missing settings fall back to 5600 K and no tint, which the next test turns into
            // unit gains.
            float kelvin = balance != null ? balance.Value : 5600;
            float tn = tint != null ? tint.Value : 0;

            // Within 1 K of daylight and 0.05 of zero tint the correction is off: unit gains with
            // w = 0.
            if (Mathf.Abs(kelvin - 5600) < 1 && Mathf.Abs(tn) < 0.05f)
            { gains = new Vector4(1, 1, 1, 0); return; }

            // Daylight and the set temperature, each as linear RGB from Planck; their per-channel
            // ratio is the correction.
            var daylight = Planck(5600);
            var light = Planck(kelvin);
            var p = new Vector3(daylight.x / light.x, daylight.y / light.y, daylight.z / light.z);   // how much more it gives each channel
            // Tint scales only green, by 2^(-0.045·tint). +4 gives about 0.88 and -10 about 1.37,
            // so positive tint leans magenta.
            var neutral = new Vector3(p.x, p.y * Mathf.Pow(2, -0.045f * tn), p.z);
            // Rec.709 luminance of the raw gains. Dividing by it below makes the
            // luminance-weighted sum of the three gains exactly 1, so brightness holds while
            // colour shifts.
            float lum = 0.2126f * neutral.x + 0.7152f * neutral.y + 0.0722f * neutral.z;

            // w = 1 tells the picture code that a correction is active.
            gains = new Vector4(neutral.x / lum, neutral.y / lum, neutral.z / lum, 1);
        }

        // Kim's cubic fit to the Planckian locus, then XYZ to linear sRGB.
        static Vector3 Planck(float kelvin)
        {
            // Clamped to the range the fit covers. The x polynomial switches at 4000 K; the y
            // polynomial switches at 2222 K and 4000 K.
            double t = Mathf.Clamp(kelvin, 1667, 25000);
            double xe;
            if (t <= 4000) xe = -(0.2661239 * 1e9) / (t * t * t) - (0.2343589 * 1e6) / (t * t) + 0.8776956e3 / t + 0.179910;
            else xe = -(3.0258469 * 1e9) / (t * t * t) + (2.1070379 * 1e6) / (t * t) + 0.2226347e3 / t + 0.240390;

            double ye;
            if (t <= 2222) ye = -1.1063814 * xe * xe * xe - 1.34811020 * xe * xe + 2.18555832 * xe - 0.20219683;
            else if (t <= 4000) ye = -0.9549476 * xe * xe * xe - 1.37418593 * xe * xe + 2.09137015 * xe - 0.16748867;
            else ye = 3.0817580 * xe * xe * xe - 5.87338670 * xe * xe + 3.75112997 * xe - 0.37001483;

            // Chromaticity x, y becomes XYZ with Y fixed at 1, so every temperature comes out at
            // equal luminance.
            double X = xe / ye, Z = (1 - xe - ye) / ye;
            // The standard XYZ-to-linear-sRGB matrix with Y = 1 folded into the middle terms.
            double r = 3.2406 * X - 1.5372 - 0.4986 * Z, g = -0.9689 * X + 1.8758 + 0.0415 * Z, b = 0.0557 * X - 0.2040 + 1.0570 * Z;
            // Each channel is floored at 0.001, so the ratios in Rebalance never divide by zero or
            // turn negative.
            return new Vector3((float)Math.Max(r, 0.001), (float)Math.Max(g, 0.001), (float)Math.Max(b, 0.001));
        }

        /// <summary>
        /// The base ISO for exposure: the body's own, or 800 with no body chosen.
        /// </summary>
        public static float BaseIso() { var b = Chosen; return b != null && b.Base > 0 ? b.Base : 800; }

        /// <summary>
        /// The second base ISO, or 0 when the body has none or no body is chosen.
        /// </summary>
        public static float SecondIso() { var b = Chosen; return b != null ? b.Second : 0; }
        /// <summary>
        /// Sensor height in mm at the screen's aspect: format width × height ÷ width, with the
        /// width kept at least 1. A 36 mm format at 1920×1080 gives 20.25 mm; -1 means no body is
        /// chosen.
        /// </summary>
        public static float High() { var b = Chosen; return b != null ? FormatOf(b).Wide * Screen.height / Mathf.Max(1, Screen.width) : -1; }
        /// <summary>
        /// A phrase naming the body and its current format, in the form "the &lt;body&gt;'s
        /// &lt;format&gt;", or null with no body.
        /// </summary>
        public static string SensorSaid() { var b = Chosen; return b != null ? "the " + b.Name + "'s " + FormatOf(b).Name : null; }

        // the record format is kept for each camera, under a key made from its name
        static string KeyFor(Body b)
        {
            // Appends only letters and digits to "format", so a body named "Ab C-1" is stored
            // under "formatAbC1". Two names that differ only in spaces or punctuation would share
            // a key.
            var s = new StringBuilder("format");
            foreach (var c in b.Name)
                if (char.IsLetterOrDigit(c)) s.Append(c);
            return s.ToString();
        }

        static Format FormatOf(Body b)
        {
            // The stored format name for this body, or null when there is no mod or nothing has
            // been kept.
            string kept = mod != null ? mod.Kept(KeyFor(b)) : null;
            foreach (var f in b.Formats)
                if (f.Name == kept) return f;
            // With no match (nothing kept, or a name not in the list) it falls back to the first
            // format, so Formats can't be empty.
            return b.Formats[0];
        }

        /// <summary>
        /// Each new instance runs Setup as it wakes, finding whatever settings exist at that point.
        /// </summary>
        void Awake() => Setup();

        /// <summary>
        /// Publishes this instance for the static drawing code.
        /// </summary>
        void Start() => running = this;

        /// <summary>
        /// Stops the meter, clears running only while it still points here, and closes any open
        /// list so the next instance starts with none.
        /// </summary>
        void OnDestroy()
        {
            scope.Off();
            if (running == this) running = null;
            open = What.None;
        }

        /// <summary>
        /// Reads the meter every frame, then polls charge and drive space only while Draw has drawn
        /// within the last three frames.
        /// </summary>
        void Update()
        {
            scope.Read();
            if (Time.frameCount - drawnAt > 3) return;

            // Twice a second: the active vessel's connected electric charge as amount over
            // capacity. No vessel, or zero capacity, leaves -1.
            if (Time.unscaledTime > chargeAt)
            {
                chargeAt = Time.unscaledTime + 0.5f;
                charge = -1;
                var v = FlightGlobals.ActiveVessel;
                if (v != null)
                {
                    v.GetConnectedResourceTotals(PartResourceLibrary.ElectricityHashcode, out double amount, out double cap, true);
                    if (cap > 0) charge = (float)(amount / cap);
                }
            }

            // the free room on the game's drive, measured off the main thread
            if (Time.unscaledTime > freeAt && !asking)
            {
                // The next free-space check comes five seconds later at the soonest, and not while
                // a job is still running.
                freeAt = Time.unscaledTime + 5;
                asking = true;
                // The drive root of the game's folder is worked out here on the main thread, so
                // the job only receives a plain string and a flag.
                string root = Path.GetPathRoot(Path.GetFullPath(KSPUtil.ApplicationRootPath));
                bool windows = Application.platform == RuntimePlatform.WindowsPlayer;
                // The job writes free and then clears asking.
                ThreadPool.QueueUserWorkItem(_ => { free = Room(root, windows); asking = false; });
            }
        }

        /// <summary>
        /// Free bytes available at root, or -1 on any exception or a false result from the Windows
        /// call; the screens show -1 as unknown media time.
        /// </summary>
        static double Room(string root, bool windows)
        {
            try
            {

                // Windows uses the free-to-caller count; other platforms use DriveInfo's available
                // space.
                if (windows)
                    return GetDiskFreeSpaceEx(root, out ulong avail, out _, out _) ? avail : -1d;
                return new DriveInfo(root).AvailableFreeSpace;
            }
            catch (Exception) { return -1; }
        }

        /// <summary>
        /// After a stale draw the meter is turned off and an open list closes, except while
        /// testing; otherwise the meter is fed the flight camera.
        /// </summary>
        void LateUpdate()
        {
            // not drawn lately: the meter stops and an open list closes
            if (Time.frameCount - drawnAt > 3)
            {
                scope.Off();
                if (open != What.None && !testing) open = What.None;
                return;
            }
            // the meter reads what the flight camera sees
            var cam = FlightCamera.fetch != null ? FlightCamera.fetch.mainCamera : null;
            // The meter's Spot flag is set only for Maker.Panasonic and Maker.Lumix bodies.
            scope.Spot = Chosen != null && (Chosen.Maker == Maker.Panasonic || Chosen.Maker == Maker.Lumix);
            // cam is null when there is no flight camera.
            scope.Use(cam, 0, 1);
        }

        // draws the chosen camera's screen; false when the viewfinder is the plain one
        public static bool Draw(float top, float bottom, float lens, float focus, bool sharp, string doing)
        {
            // No body chosen means the plain viewfinder; returning false lets the caller draw that
            // instead.
            var b = Chosen;
            if (b == null) return false;       // nothing of ours is drawn, so nothing is ours to click
            // Non-repaint events return true without drawing, so hots and rows stay as the last
            // repaint left them for OnGUI to test.
            if (Event.current.type != EventType.Repaint) return true;
            // Marks the screen as live for Update, LateUpdate and OnGUI.
            drawnAt = Time.frameCount;
            // Every repaint rebuilds hots from scratch as the readings are drawn.
            hots.Clear();
            Ready();

            // One snapshot of settings and game state, so every reading in this frame agrees.
            var s = new Shown(b, top, bottom, lens, focus, sharp, doing);
            // The centre cross and thirds go first, so the maker's bars draw over them.
            Marks(s);

            switch (b.Maker)
            {
                case Maker.Arri: Arri(s); break;
                case Maker.Venice: Venice(s); break;
                case Maker.SonyFx: SonyFx(s); break;
                case Maker.Red: Red(s); break;
                case Maker.Blackmagic: Blackmagic(s); break;
                case Maker.Canon: Canon(s); break;
                case Maker.Panasonic: Panasonic(s); break;
                case Maker.Fujifilm: Fujifilm(s); break;
                case Maker.Nikon: Nikon(s); break;
                case Maker.Lumix: Lumix(s); break;
            }
            // The open list is drawn last, on top of everything else.
            Picker(s);
            return true;
        }

        // --- drawing ---

        static void Ready()
        {
            // Textures are created on first use, and again if the engine has destroyed them, since
            // a destroyed texture compares equal to null.
            if (white == null) { white = new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "Cinema Camera: white" }; white.SetPixel(0, 0, Color.white); white.Apply(); }
            if (round == null)
            {
                round = new Texture2D(32, 32, TextureFormat.RGBA32, false) { name = "Cinema Camera: dot", wrapMode = TextureWrapMode.Clamp };
                // Alpha is 15.5 minus the texel's distance from the centre, clamped to 0–1. The
                // result is solid inside radius 14.5 and clear past 15.5; corner (0,0), about 21.9
                // away, is clear.
                for (int y = 0; y < 32; y++) for (int x = 0; x < 32; x++)
                        round.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(15.5f - Mathf.Sqrt((x - 15.5f) * (x - 15.5f) + (y - 15.5f) * (y - 15.5f)))));
                round.Apply();
            }
        }

        /// <summary>
        /// Fills r with solid colour by tinting the white texture, then restores GUI.color.
        /// </summary>
        static void Box(Rect r, Color c)
        {
            var was = GUI.color; GUI.color = c;
            GUI.DrawTexture(r, white);
            GUI.color = was;
        }

        /// <summary>
        /// Four strips of the given thickness along the inside of r, so the outline stays within r.
        /// </summary>
        static void Frame(Rect r, float thick, Color c)
        {
            Box(new Rect(r.x, r.y, r.width, thick), c);
            Box(new Rect(r.x, r.yMax - thick, r.width, thick), c);
            Box(new Rect(r.x, r.y, thick, r.height), c);
            Box(new Rect(r.xMax - thick, r.y, thick, r.height), c);
        }

        /// <summary>
        /// A disc of the given diameter centred on x, y, tinted by c.
        /// </summary>
        static void Dot(float x, float y, float size, Color c)
        {
            var was = GUI.color; GUI.color = c;
            GUI.DrawTexture(new Rect(x - size * 0.5f, y - size * 0.5f, size, size), round);
            GUI.color = was;
        }

        /// <summary>
        /// Returns the single shared style, resized and reweighted for this call; sizes below 7
        /// round up to 7. Because the object is shared, a later Style call changes it for every
        /// holder.
        /// </summary>
        static GUIStyle Style(float size, bool bold)
        {
            if (style == null)
                style = new GUIStyle(GUI.skin.label)
                {
                    wordWrap = false, richText = false, clipping = TextClipping.Overflow,
                    padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0)
                };
            style.fontSize = Mathf.Max(7, Mathf.RoundToInt(size));
            style.fontStyle = bold ? FontStyle.Bold : FontStyle.Normal;
            style.normal.textColor = Color.white;
            return style;
        }

        /// <summary>
        /// The pixel width of the text at that size and weight.
        /// </summary>
        static float Width(string text, float size, bool bold = true)
            => Style(size, bold).CalcSize(new GUIContent(text)).x;

        /// <summary>
        /// Draws one line of text and returns its width so callers can advance a cursor. side -1
        /// puts the left edge at x, 0 centres on x, and 1 puts the right edge at x: a width of 40
        /// with side 1 at x = 300 draws from 260. The rectangle gets 2 pixels of extra width.
        /// </summary>
        static float Say(float x, float y, string text, float size, Color colour, int side = -1, Edge edge = Edge.None, bool bold = true)
        {
            var style = Style(size, bold);
            var words = new GUIContent(text);
            var wide = style.CalcSize(words);
            var at = new Rect(side < 0 ? x : side == 0 ? x - 0.5f * wide.x : x - wide.x, y, wide.x + 2, wide.y);

            var was = GUI.color;
            // Shadow and outline copies are drawn first in near-black, at 0.85 of the text
            // colour's alpha, so faint text gets a faint edge.
            if (edge != Edge.None)
            {
                GUI.color = new Color(0, 0, 0, 0.85f * colour.a);
                if (edge == Edge.Shadow)
                    GUI.Label(new Rect(at.x + 1, at.y + 1, at.width, at.height), words, style);
                else
                {   // an outline is the same words drawn four times, one step along each axis, underneath the real one
                    GUI.Label(new Rect(at.x - 1, at.y, at.width, at.height), words, style);
                    GUI.Label(new Rect(at.x + 1, at.y, at.width, at.height), words, style);
                    GUI.Label(new Rect(at.x, at.y - 1, at.width, at.height), words, style);
                    GUI.Label(new Rect(at.x, at.y + 1, at.width, at.height), words, style);
                }
            }
            GUI.color = colour;
            GUI.Label(at, words, style);
            GUI.color = was;

            // The width without the 2 extra pixels; cursors advance by this.
            return wide.x;
        }

        /// <summary>
        /// How text is edged: Shadow adds one copy offset down-right, Outline adds four around it.
        /// </summary>
        enum Edge { None, Shadow, Outline }

        /// <summary>
        /// Draws a reading like Say and registers it as clickable for what. The hot area is padded
        /// 4 px on each side and 3 px above and below, so small text is easy to hit. OnGUI skips
        /// hots whose What is None.
        /// </summary>
        static float Value(float x, float y, string text, float size, Color colour, What what,
            int side = -1, Edge edge = Edge.None, bool bold = true)
        {
            float wide = Say(x, y, text, size, colour, side, edge, bold);
            // Rebuilt from the returned width with Say's side rule; the height is 1.2 times the
            // size.
            var at = new Rect(side < 0 ? x : side == 0 ? x - 0.5f * wide : x - wide, y, wide, size * 1.2f);
            hots.Add(new Hot { Where = new Rect(at.x - 4, at.y - 3, at.width + 8, at.height + 6), What = what });

            // Underlines the reading whose list is open, at least 1 px thick.
            if (open == what)
                Box(new Rect(at.x, at.yMax + 1, at.width, Mathf.Max(1, size * 0.12f)), colour);
            return wide;
        }

        // a small label over its reading, the two stacked
        static float Pair(float x, float y, string label, string value, What what, float k,
            Color dim, Color bright, float labelSize = 10.5f, float valueSize = 17, Edge edge = Edge.None)
        {
            // The label is never bold; the value sits 1.15 label sizes below it, scaled by k.
            float a = Say(x, y, label, labelSize * k, dim, edge: edge, bold: false);
            float b = what == What.None ? Say(x, y + labelSize * 1.15f * k, value, valueSize * k, bright, edge: edge)
                                        : Value(x, y + labelSize * 1.15f * k, value, valueSize * k, bright, what, edge: edge);
            // Returns the wider of the two, so rows of pairs advance past both.
            return Mathf.Max(a, b);
        }

        // a cross at the centre, and the thirds when the finder asks for them
        static void Marks(Shown s)
        {
            // middle is the screen's horizontal centre and centre the picture's vertical one, so
            // the cross sits in the middle of the picture even when bars cover the top and bottom.
            float k = s.K, middle = s.Wide * 0.5f, centre = (s.Top + s.Bottom) * 0.5f;
            // Lines are at least one pixel thick and are rounded to whole pixels as k grows.
            float thin = Mathf.Max(1, Mathf.Round(k));
            var dim = new Color(1, 1, 1, 0.7f);
            Box(new Rect(middle - 9 * k, centre - thin * 0.5f, 18 * k, thin), dim);
            Box(new Rect(middle - thin * 0.5f, centre - 9 * k, thin, 18 * k), dim);

            // Thirds are drawn only when the finder setting's value is 2, which Shown.Thirds
            // records.
            if (!s.Thirds) return;
            var rule = new Color(1, 1, 1, 0.22f);
            for (int i = 1; i <= 2; i++)
            {
                // Vertical thirds of the full screen width, and horizontal thirds between top and
                // bottom.
                Box(new Rect(s.Wide * i / 3, s.Top, thin, s.Bottom - s.Top), rule);
                Box(new Rect(0, s.Top + (s.Bottom - s.Top) * i / 3, s.Wide, thin), rule);
            }
        }

        /// <summary>
        /// The angle list for each angle-set maker; makers not named here get SonyAngles.
        /// </summary>
        static float[] AnglesOf(Maker m) => m == Maker.Arri || m == Maker.Panasonic ? ArriAngles : m == Maker.Canon ? CanonAngles : m == Maker.Blackmagic ? BmdAngles : SonyAngles;
        static bool BySpeed(Maker m) => m == Maker.SonyFx || m == Maker.Fujifilm || m == Maker.Nikon || m == Maker.Lumix;   // these cameras are set in 1/x, not by angle

        /// <summary>
        /// Maker.Fujifilm and Maker.Lumix show the speed bare and the rest as 1/x, so 48 reads "48"
        /// or "1/48". Rounding to an integer drops any fraction.
        /// </summary>
        static string SpeedSaid(Maker m, float x)
        { string slash = m == Maker.Fujifilm || m == Maker.Lumix ? "" : "1/"; return slash + Mathf.RoundToInt(x).ToString(CultureInfo.InvariantCulture); }

        static string ShutterSaid(Shown s)
        {
            // Speed-set makers show the stored shutter value, or 48 when the setting is missing.
            if (BySpeed(s.Maker)) return SpeedSaid(s.Maker, shutter != null ? shutter.Value : 48);
            float an = s.Angle;                 // quantised to the angle this camera offers, so one chosen is the one shown
            // At 23.976 fps with shutter 48 the angle is 179.82, within 0.6% of 180, so 180 is
            // shown. An angle near none in the list is shown as computed.
            foreach (var a in AnglesOf(s.Maker)) if (Mathf.Abs(a - an) <= a * 0.006f) { an = a; break; }
            // The same 180° prints "180.00°" for Maker.Canon, "180.0deg" for Maker.Panasonic,
            // "180°" for Maker.Red and Maker.Blackmagic, and "180.0°" for the rest.
            return s.Maker == Maker.Canon ? an.ToString("0.00", CultureInfo.InvariantCulture) + "°"
                 : s.Maker == Maker.Panasonic ? an.ToString("0.0", CultureInfo.InvariantCulture) + "deg"
                 : s.Maker == Maker.Red || s.Maker == Maker.Blackmagic ? an.ToString("0.#", CultureInfo.InvariantCulture) + "°"
                 : an.ToString("0.0", CultureInfo.InvariantCulture) + "°";
        }

        /// <summary>
        /// 23.976 prints "23.976" on Maker.Arri and "23.98" on Maker.Blackmagic, Maker.Fujifilm and
        /// the default. It prints "24p" on Maker.Nikon (rounded) and "23.98p" on Maker.Lumix. A
        /// whole 24 on Blackmagic or Fujifilm prints just "24".
        /// </summary>
        static string RateSaid(Maker m, float r)
        {
            var c = CultureInfo.InvariantCulture;
            return m == Maker.Arri ? r.ToString("0.000", c)
                 : m == Maker.Blackmagic || m == Maker.Fujifilm
                    ? (Mathf.Abs(r - Mathf.Round(r)) < 0.001f ? Mathf.RoundToInt(r).ToString(c) : r.ToString("0.00", c))
                 : m == Maker.Nikon ? Mathf.RoundToInt(r).ToString(c) + "p" : m == Maker.Lumix ? r.ToString("0.00", c) + "p" : r.ToString("0.00", c);
        }

        /// <summary>
        /// Below 0.05 stops counts as clear. Two stops prints "0.6" for Arri, Venice and the
        /// default, "ND 1/4" for SonyFx (as 2^stops), "2.0" for Red, "2 STOP" for Blackmagic and
        /// "ND 2 stops" for Canon.
        /// </summary>
        static string NdSaid(Maker m, float stops)
        {
            var c = CultureInfo.InvariantCulture;
            bool clear = stops < 0.05f;
            switch (m)
            {
                case Maker.Arri:
                case Maker.Venice: return clear ? "Clear" : (stops * 0.3f).ToString("0.0", c);     // optical density, 0.3 a stop
                case Maker.SonyFx: return clear ? "ND Clear" : "ND 1/" + Mathf.RoundToInt(Mathf.Pow(2, stops)).ToString(c);
                case Maker.Red: return clear ? "Clear" : stops.ToString("0.0", c);
                case Maker.Blackmagic: return clear ? "CLEAR" : Mathf.RoundToInt(stops) + " STOP";
                case Maker.Canon: return clear ? "ND OFF" : "ND " + stops.ToString("0.#", c) + " stops";
                default: return clear ? "ND:CLEAR" : "ND:" + (stops * 0.3f).ToString("0.0", c);
            }
        }

        /// <summary>
        /// Below 10 the number gets one decimal, otherwise none. 2.8 gives "T 2.8" on Arri, "T2.8"
        /// on Venice, "f2.8" on Blackmagic and "F2.8" elsewhere, and 11 gives "F11". Panasonic
        /// always uses one decimal, as in "T11.0".
        /// </summary>
        static string IrisSaid(Maker m, float f)
        {
            var c = CultureInfo.InvariantCulture;
            string number = f.ToString(f < 10 ? "0.0" : "0", c);
            return m == Maker.Panasonic ? "T" + f.ToString("0.0", c)
                 : (m == Maker.Arri ? "T " : m == Maker.Venice ? "T" : m == Maker.Blackmagic ? "f" : "F") + number;
        }

        /// <summary>
        /// Tint +1.5 prints "+15" on Venice (tenths padded to two digits), "8" on Blackmagic (×5,
        /// rounded) and "+2" on Canon (rounded, "±0" within 0.05). It prints "1.5" on Red and
        /// "+1.5" elsewhere.
        /// </summary>
        static string TintSaid(Maker m, float t)
        {
            var c = CultureInfo.InvariantCulture;
            return m == Maker.Venice ? (t >= 0 ? "+" : "-") + Mathf.Abs(Mathf.RoundToInt(t * 10)).ToString("00", c)
                 : m == Maker.Blackmagic ? Mathf.RoundToInt(t * 5).ToString(c)
                 : m == Maker.Canon ? (Mathf.Abs(t) < 0.05f ? "±0" : (t > 0 ? "+" : "-") + Mathf.Abs(Mathf.RoundToInt(t)).ToString(c))
                 : m == Maker.Red ? t.ToString("0.0", c)
                 : (t >= 0 ? "+" : "-") + Mathf.Abs(t).ToString("0.0", c);
        }

        static string Kelvin(float k) => Mathf.RoundToInt(k).ToString(CultureInfo.InvariantCulture) + "K";

        /// <summary>
        /// 999.5 m and beyond reads as infinity. From 10 m up it shows whole metres ("12 m");
        /// nearer distances get one decimal ("2.4 m").
        /// </summary>
        static string Metres(float m)
            => m >= 999.5f ? "∞" : m >= 10 ? m.ToString("F0", CultureInfo.InvariantCulture) + " m"
                                           : m.ToString("F1", CultureInfo.InvariantCulture) + " m";

        /// <summary>
        /// A negative value (unknown room) reads "--min"; otherwise the minutes are floored and
        /// capped at 9999.
        /// </summary>
        static string Minutes(float m) => m < 0 ? "--min" : Mathf.Min(Mathf.FloorToInt(m), 9999) + "min";

        /// <summary>
        /// The selected LUT option's name, cut to 25 characters plus an ellipsis when longer than
        /// 26; "No LUT" when none is chosen.
        /// </summary>
        static string LookName(Shown s)
        {
            if (Luts.lutChoice == null || Luts.lutChoice.Value <= 0) return "No LUT";

            string now = Luts.lutChoice.Options[Luts.lutChoice.Value];
            return now.Length > 26 ? now.Substring(0, 25) + "…" : now;
        }

        /// <summary>
        /// Whether peaking is on; false when the setting is missing.
        /// </summary>
        static bool Peaking => peaking != null && peaking.Value;

        // the curve the camera records
        static string Curve => Luts.recorded != null ? Luts.CurveName(Luts.recorded.Value) : "As seen (Rec.709)";

        // --- ARRI: a bar of settings along the bottom, and a thinner one along the top ---
        static void Arri(Shown s)
        {
            float k = s.K, w = s.Wide;
            // bar is the bottom strip's height and lines its top edge; labels are drawn smaller
            // than readings.
            float bar = 32 * k, lines = s.Bottom - bar, size = 15.5f * k, label = 10.5f * k;
            Box(new Rect(0, lines, w, bar), new Color(0, 0, 0, 0.78f));
            // ty centres a reading in the bar, and ly drops the smaller label by part of the size
            // difference so both sit on one line.
            float ty = lines + 0.5f * (bar - size * 1.2f);
            float ly = ty + 0.32f * (size - label);
            float x = 14 * k;

            // Draws a dim label and its clickable reading at x, then moves x past both plus an 18k
            // gap, so call order is left-to-right order.
            void Inline(string m, string v, What what)
            {
                x += Say(x, ly, m, label, Dim, bold: false) + 5 * k;
                x += Value(x, ty, v, size, White, what) + 18 * k;
            }

            // The status lamp is red while recording (game not paused) and green on standby.
            Dot(x + 5 * k, lines + 0.5f * bar, 10 * k, s.Rec ? RecRed : Green);
            x += 14 * k;
            x += Say(x, ty, s.Rec ? "REC" : "STBY", size, s.Rec ? RecRed : Green) + 22 * k;
            Inline("FPS", RateSaid(s.Maker, s.Rate), What.Rate);
            Inline("SHTR", ShutterSaid(s), What.Shutter);
            Inline("EI", Mathf.RoundToInt(s.Speed).ToString(CultureInfo.InvariantCulture), What.Speed);
            // ND is clickable only on a body with an ND list. Without one, a nonzero filter is
            // shown as external and isn't clickable, and zero shows nothing.
            if (s.Body.Nd != null)
                Inline("ND", NdSaid(s.Maker, s.Nd), What.Nd);
            else if (s.Nd > 0.05f)
                Inline("ND", "EXT " + NdSaid(s.Maker, s.Nd), What.None);
            Inline("WB", Kelvin(s.Kelvin), What.Balance);
            Inline("CC", TintSaid(s.Maker, s.Tint), What.Tint);

            // from the right: the timecode, the lens, the focus and the iris
            float right = w - 14 * k;
            // Each item is right-aligned at right, which then moves left past it, so the iris ends
            // up innermost.
            right -= Say(right, ty, s.Clock, size, White, 1) + 5 * k;
            right -= Say(right, ly, "TC", label, Dim, 1, bold: false) + 20 * k;
            right -= Say(right, ty, Mathf.RoundToInt(s.Lens) + " mm", size, White, 1) + 14 * k;
            // The focus distance turns amber when focus isn't sharp.
            right -= Say(right, ty, Metres(s.Focus), size, s.Sharp ? White : Amber, 1) + 14 * k;
            Value(right, ty, IrisSaid(s.Maker, s.Iris), size, White, What.Iris, 1);

            // The top strip is 24k tall with 12k text centred in it.
            float top = 24 * k, small = 12 * k, line = s.Top + 0.5f * (top - small * 1.2f);
            Box(new Rect(0, s.Top, w, top), new Color(0, 0, 0, 0.62f));

            float left = 14 * k;
            left += Value(left, line, s.Format, small, White, What.Format) + 8 * k;
            Say(left, line, "·  " + s.Body.Codec, small, Dim);
            // The look sits at screen centre: it names the LUT when one is laid on, and otherwise
            // the recorded curve in dim text.
            Value(0.5f * w, line, "LOOK  " + (s.Laid ? LookName(s) : Curve), small, s.Laid ? White : Dim, What.Look, 0);

            float end = w - 14 * k;
            // Charge maps linearly to 21.0–29.4 V, so half charge reads 25.2V. Without a reading
            // it shows DC 24.0V, and below 15% it turns red.
            end -= Say(end, line, charge >= 0 ? (21 + 8.4f * charge).ToString("0.0", CultureInfo.InvariantCulture) + "V" : "DC 24.0V",
                small, charge >= 0 && charge < 0.15f ? RecRed : White, 1) + 16 * k;
            end -= Say(end, line, "MEDIA " + Minutes(s.MediaMinutes), small, White, 1) + 16 * k;
            // Zebra and false colour both light the tool amber; mode 4 also names the zebra level.
            int mode = Tool;
            end -= Value(end, line, mode == 4 ? "ZEBRA " + Mathf.RoundToInt(ZebraLevel * 100) + "%" : "FALSE COLOR",
                small, mode == 0 ? Dim : Amber, What.Tool, 1) + 16 * k;
            Value(end, line, "PEAKING", small, Peaking ? Amber : Dim, What.Peaking, 1);

            // The status line, when there is one, sits just under the top strip.
            if (s.Doing.Length > 0)
                Say(w * 0.5f, s.Top + top + 8 * k, s.Doing, small, new Color(1, 1, 1, 0.75f), 0, Edge.Shadow);
        }

        // --- Venice 2 ---
        static void Venice(Shown s)
        {
            float k = s.K, w = s.Wide, pad = 10 * k, gap = 3 * k;
            // Six equal cells with five gaps across the padded width. At 1920×1080 (k 1.5) each
            // cell is (1920 − 30 − 22.5) / 6 ≈ 311 px.
            float cellHigh = 58 * k, cellWide = (w - 2 * pad - 5 * gap) / 6, cellsTop = s.Bottom - pad - cellHigh;
            string[] names = { "FPS", "EI", "Shutter", "ND", "Look", "WB" };

            // The cell index picks its reading: 0 rate, 1 EI, 2 shutter, 3 ND, 4 look, 5 white
            // balance with tint. The names array must stay in that order.
            for (int i = 0; i < 6; i++)
            {
                var rect = new Rect(pad + i * (cellWide + gap), cellsTop, cellWide, cellHigh);
                Box(rect, new Color(0.05f, 0.05f, 0.05f, 0.86f));
                Say(rect.x + 9 * k, rect.y + 6 * k, names[i], 12.5f * k, White, edge: Edge.None, bold: false);

                float top = rect.y + 24 * k, size = 22 * k;
                switch (i)
                {
                    case 0: Value(rect.x + 9 * k, top, RateSaid(s.Maker, s.Rate), size, Orange, What.Rate); break;
                    case 1: Value(rect.x + 9 * k, top, Mathf.RoundToInt(s.Speed).ToString(CultureInfo.InvariantCulture), size, Orange, What.Speed); break;
                    case 2: Value(rect.x + 9 * k, top, ShutterSaid(s), size, Orange, What.Shutter); break;
                    // ND is clickable here regardless of the body; with no ND list Options returns
                    // no rows and Picker closes the list.
                    case 3: Value(rect.x + 9 * k, top, NdSaid(s.Maker, s.Nd), size, Orange, What.Nd); break;
                    // Shows the display LUT's name when a LUT is laid on, and the log name
                    // otherwise.
                    case 4: Value(rect.x + 9 * k, top, s.Laid ? "s709" : "S-Log3", size, Orange, What.Look); break;
                    case 5:
                        // Tint sits right of the kelvin value, at 0.62 of its size and 0.3 size
                        // lower.
                        float near = Value(rect.x + 9 * k, top, Mathf.RoundToInt(s.Kelvin).ToString(CultureInfo.InvariantCulture), size, Orange, What.Balance);
                        Value(rect.x + 9 * k + near + 8 * k, top + 0.3f * size, TintSaid(s.Maker, s.Tint), 0.62f * size, Orange, What.Tint);
                        break;
                }
            }

            // The slate strip sits one gap above the cells; from centres its text vertically.
            float slate = 24 * k, slateTop = cellsTop - gap - slate, slateSize = 13 * k, from = slateTop + (slate - slateSize * 1.2f) * 0.5f;
            Box(new Rect(pad, slateTop, w - 2 * pad, slate), new Color(0.05f, 0.05f, 0.05f, 0.78f));

            float next = pad + 8 * k;
            // The state badge fits its word plus 12k; it is red while recording and green on
            // standby.
            var stateRect = new Rect(next, slateTop + 4 * k, Width(s.Rec ? "Rec" : "Stby", slateSize) + 12 * k, slate - 8 * k);
            Box(stateRect, s.Rec ? RecRed : new Color(0.15f, 0.55f, 0.2f, 1));
            Say(stateRect.x + 6 * k, from, s.Rec ? "Rec" : "Stby", slateSize, White);

            next = stateRect.xMax + 14 * k;
            next += Say(next, from, "TCG " + s.Clock, slateSize, White) + 22 * k;
            next += Value(next, from, s.Format, slateSize, White, What.Format) + 16 * k;
            next += Say(next, from, s.Body.Codec, slateSize, Dim) + 16 * k;
            next += Value(next, from, Tool == 4 ? "Zebra " + Mathf.RoundToInt(ZebraLevel * 100) : "Zebra Off", slateSize, Tool == 4 ? Amber : Dim, What.Tool) + 16 * k;
            Value(next, from, Peaking ? "Peaking On" : "Peaking Off", slateSize, Peaking ? Amber : Dim, What.Peaking);

            // charge and the media's room take the right end, then the iris
            float rightEnd = w - pad - 8 * k;
            // Charge reads 12.0–16.8 V linearly. Media minutes and then the iris are laid out
            // leftward from the right end.
            float end = rightEnd - (Say(rightEnd, from, charge >= 0 ? (12 + 4.8f * charge).ToString("0.0", CultureInfo.InvariantCulture) + "V" : "DC IN", slateSize, White, 1) + 18 * k);
            end -= Say(end, from, "A: " + Minutes(s.MediaMinutes), slateSize, White, 1) + 18 * k;
            Value(end, from, IrisSaid(s.Maker, s.Iris), slateSize, White, What.Iris, 1);

            if (s.Doing.Length > 0)
                Say(w * 0.5f, s.Top + 12 * k, s.Doing, slateSize, new Color(1, 1, 1, 0.75f), 0, Edge.Shadow);
        }

        // --- Sony FX (BURANO, FX9, FX6, FX3, FX30) ---
        static void SonyFx(Shown s)
        {
            // Readings are outlined text over the picture, in a left column and a right-aligned
            // column ending at right.
            float k = s.K, w = s.Wide, size = 15 * k, column = 18 * k, right = w - 18 * k;
            float lines = s.Top + 10 * k;
            Edge look = Edge.Outline;

            // The framed slot letter and the status word are centred as one group; across is where
            // the group starts.
            float mark = Width("A", size * 0.8f) + 6 * k;
            float across = 0.5f * w - 0.5f * (mark + 6 * k + Width(s.Rec ? "●Rec" : "Stby", size));
            Frame(new Rect(across, lines + 1 * k, mark, size * 1.1f), Mathf.Max(1, k), White);
            Say(across + 3 * k, lines + 2 * k, "A", size * 0.8f, White, edge: look);
            Say(across + mark + 6 * k, lines, s.Rec ? "●Rec" : "Stby", size, s.Rec ? RecRed : White, edge: look);
            // Charge as a percentage, DC IN when unknown, red below 15%.
            Say(right, lines, charge >= 0 ? Mathf.RoundToInt(charge * 100) + "%" : "DC IN", size, charge >= 0 && charge < 0.15f ? RecRed : White, 1, look);

            // Focus mode and distance, with the space removed, so "2.4 m" shows as "2.4m".
            Say(column, lines + 26 * k, (s.Manual ? "MF " : "AF ") + Metres(s.Focus).Replace(" ", ""), size,
                   s.Sharp ? White : Amber, edge: look);

            // The right column steps down 24k per row.
            float next = lines + 26 * k, rung = 24 * k;
            Value(right, next, s.Format, size, White, What.Format, 1, look); next += rung;
            Value(right, next, RateSaid(s.Maker, s.Rate) + "P", size, White, What.Rate, 1, look); next += rung;
            Say(right, next, s.Body.Codec, size, White, 1, look); next += rung;
            // The log label depends on whether the recorded setting's value is 3, and the same
            // flag later switches the speed label between EI and ISO.
            bool slog = Luts.recorded != null && Luts.recorded.Value == 3;
            Say(right, next, slog ? "S-Log3" : "S-Cinetone", size, White, 1, look); next += rung;
            Value(right, next, s.Laid ? "LUT s709" : "LUT Off", size, White, What.Look, 1, look); next += rung;
            Say(right, next, "Base " + Mathf.RoundToInt(s.Body.Base), size, White, 1, look); next += rung;
            Value(right, next, Tool == 4 ? "Zebra " + Mathf.RoundToInt(ZebraLevel * 100) : "Zebra Off", size,
                Tool == 4 ? Amber : White, What.Tool, 1, look); next += rung;
            Value(right, next, Peaking ? "Peaking" : "Peaking Off", size, Peaking ? Amber : White, What.Peaking, 1, look);
            Say(column, 0.5f * (s.Top + s.Bottom) + 20 * k, "A  " + Minutes(s.MediaMinutes), size, White, edge: look);

            float histWide = 150 * k, histHigh = 80 * k;
            Histogram(new Rect(right - histWide, s.Bottom - 64 * k - histHigh, histWide, histHigh),
                new Color(0, 0, 0, 0.35f), new Color(1, 1, 1, 0.75f), White, false);
            float bottomRow = s.Bottom - 30 * k, balanceRow = bottomRow - 26 * k;
            float near = Value(column, balanceRow, "W:P " + Kelvin(s.Kelvin), size, White, What.Balance, edge: look);
            Value(column + near + 10 * k, balanceRow, TintSaid(s.Maker, s.Tint), size * 0.85f, White, What.Tint, edge: look);
            Say(column, bottomRow, "TCG " + s.Clock, size, White, edge: look);
            if (s.Body.Nd != null)
                Value(0.22f * w, bottomRow, NdSaid(s.Maker, s.Nd), size, White, What.Nd, edge: look);
            Value(0.33f * w, bottomRow, IrisSaid(s.Maker, s.Iris), size, White, What.Iris, edge: look);
            // EI while recording log, ISO otherwise.
            Value(0.43f * w, bottomRow, (slog ? "EI " : "ISO ") + Mathf.RoundToInt(s.Speed), size, White, What.Speed, edge: look);
            Value(0.58f * w, bottomRow, ShutterSaid(s), size, White, What.Shutter, edge: look);

            // the exposure meter's scale, with its centre mark
            float pin = 0.72f * w, span = 60 * k, level = bottomRow + 0.6f * size;
            // The scale is fixed; no meter reading is drawn on it.
            Box(new Rect(pin, level - 1 * k, span, 2 * k), White);
            Box(new Rect(pin + 0.5f * span - 1.5f * k, level - 6 * k, 3 * k, 12 * k), White);

            // Audio meters drawn empty.
            Meters(right - 110 * k, bottomRow - 2 * k, 110 * k, 20 * k, k);

            if (s.Doing.Length > 0)
                Say(w * 0.5f, lines + 26 * k, s.Doing, 12.5f * k, new Color(1, 1, 1, 0.75f), 0, look);
        }

        // --- RED ---
        static void Red(Shown s)
        {
            float k = s.K, w = s.Wide, bar = 42 * k;
            var top = new Color(0.02f, 0.02f, 0.02f, 0.86f);
            var dim = new Color(0.6f, 0.6f, 0.6f, 1);
            Box(new Rect(0, s.Top, w, bar), top);

            // Each cell holds a label, a reading and what a click opens. The cells share the top
            // bar equally, so adding ND narrows all of them.
            var cells = new List<KeyValuePair<string, KeyValuePair<string, What>>>();
            cells.Add(Cell("FPS", RateSaid(s.Maker, s.Rate), What.Rate));
            cells.Add(Cell("ISO", Mathf.RoundToInt(s.Speed).ToString(CultureInfo.InvariantCulture), What.Speed));
            cells.Add(Cell("IRIS", IrisSaid(s.Maker, s.Iris), What.Iris));
            cells.Add(Cell("SHUTTER", ShutterSaid(s), What.Shutter));
            cells.Add(Cell("WB", Kelvin(s.Kelvin), What.Balance));
            cells.Add(Cell("TINT", TintSaid(s.Maker, s.Tint), What.Tint));
            if (s.Body.Nd != null)
                cells.Add(Cell("ND", NdSaid(s.Maker, s.Nd), What.Nd));
            cells.Add(Cell("RES", s.Format, What.Format));
            cells.Add(Cell("CODEC", s.Body.Codec, What.None));
            cells.Add(Cell("LOOK", s.Laid ? "IPP2 709" : "Log3G10", What.Look));

            // At 1920 wide with ten cells (ND present) and k 1.5, each cell takes (1920 − 30) / 10
            // = 189 px.
            float width = (w - 20 * k) / cells.Count;
            for (int i = 0; i < cells.Count; i++)
            {
                float at = 10 * k + i * width;
                // Thin dividers go between cells, not before the first.
                if (i > 0) Box(new Rect(at - 1, s.Top + 8 * k, 1, bar - 16 * k), new Color(1, 1, 1, 0.18f));
                Pair(at + 8 * k, s.Top + 5 * k, cells[i].Key, cells[i].Value.Key, cells[i].Value.Value, k, dim, White, 10, 16.5f);
            }

            float deep = 58 * k, lines = s.Bottom - deep;
            Box(new Rect(0, lines, w, deep), top);

            // the histogram with its clip posts, then a lamp for each channel that clips
            var hist = new Rect(14 * k, lines + 8 * k, 230 * k, deep - 16 * k);
            // Drawn with posts, so crushed and clipped shares show at its two ends.
            Histogram(hist, new Color(0.1f, 0.1f, 0.1f, 1), new Color(0.85f, 0.85f, 0.85f, 0.9f), White, true);
            float lamps = hist.xMax + 16 * k, middle = lines + 0.5f * deep;
            Color[] lamp = { new Color(1, 0.2f, 0.2f, 1), new Color(0.25f, 1, 0.3f, 1), new Color(0.3f, 0.5f, 1, 1) };
            // Per-channel clipped shares from the meter, or zero without a running instance.
            float[] clipped =
            {
                running != null ? running.scope.ClipRed : 0,
                running != null ? running.scope.ClipGreen : 0,
                running != null ? running.scope.ClipBlue : 0,
            };
            // A lamp lights in its channel's colour above 2% clipped; otherwise it sits at a
            // quarter brightness.
            for (int i = 0; i < 3; i++)
                Dot(lamps + 6 * k, middle - 14 * k + i * 14 * k, 10 * k,
                    clipped[i] > 0.02f ? lamp[i] : new Color(lamp[i].r * 0.25f, lamp[i].g * 0.25f, lamp[i].b * 0.25f, 1));

            float across = lamps + 30 * k, row = lines + 10 * k;
            across += Pair(across, row, "TC", s.Clock, What.None, k, dim, White, 10, 18) + 26 * k;
            Say(across, row + 11.5f * k, s.Rec ? "REC" : "STBY", 18 * k, s.Rec ? RecRed : dim);
            across += 70 * k;
            int mode = Tool;
            // The tool reads ZEBRA with its level, OFF, or EXPOSURE for false colour.
            across += Pair(across, row, "TOOL", mode == 4 ? "ZEBRA " + Mathf.RoundToInt(ZebraLevel * 100) : mode == 0 ? "OFF" : "EXPOSURE",
                What.Tool, k, dim, mode == 0 ? White : Amber, 10, 18) + 26 * k;
            Pair(across, row, "FOCUS", Peaking ? "PEAKING" : "OFF", What.Peaking, k, dim, Peaking ? Amber : White, 10, 18);

            float end = w - 16 * k;
            // Pair draws left-aligned, so the battery pair starts 70k left of end and the media
            // pair 110k left of the moved end.
            end -= Pair(end - 70 * k, row, "BATTERY", charge >= 0 ? Mathf.RoundToInt(charge * 100) + "%" : "DC", What.None, k, dim,
                charge >= 0 && charge < 0.15f ? RecRed : White, 10, 18) + 28 * k;
            float media = s.MediaMinutes;
            // Media time in hours and minutes: 130.5 minutes reads "2h 10m".
            Pair(end - 110 * k, row, "MEDIA", media < 0 ? "--" : Mathf.FloorToInt(media / 60) + "h " + Mathf.FloorToInt(media % 60) + "m",
                What.None, k, dim, White, 10, 18);

            if (s.Doing.Length > 0)
                Say(w * 0.5f, s.Top + bar + 8 * k, s.Doing, 12.5f * k, new Color(1, 1, 1, 0.75f), 0, Edge.Shadow);
        }

        // a label, its reading, and what clicking the reading opens
        static KeyValuePair<string, KeyValuePair<string, What>> Cell(string label, string value, What what)
            => new KeyValuePair<string, KeyValuePair<string, What>>(label, new KeyValuePair<string, What>(value, what));

        // --- Blackmagic ---
        static void Blackmagic(Shown s)
        {
            float k = s.K, w = s.Wide, bar = 48 * k;
            Box(new Rect(0, s.Top, w, bar), new Color(0, 0, 0, 0.55f));
            var dim = new Color(0.72f, 0.72f, 0.72f, 1);
            // setting is the y of every label and value pair; mark is the gap after each pair.
            float setting = s.Top + 6 * k, mark = 26 * k, next = 22 * k;
            next += Pair(next, setting, "FPS", RateSaid(s.Maker, s.Rate), What.Rate, k, dim, White, 10.5f, 19) + mark;
            next += Pair(next, setting, "SHUTTER", ShutterSaid(s), What.Shutter, k, dim, White, 10.5f, 19) + mark;
            next += Pair(next, setting, "IRIS", IrisSaid(s.Maker, s.Iris), What.Iris, k, dim, White, 10.5f, 19) + mark;
            // ND is the last item on the left and appears only when the body has an ND list.
            if (s.Body.Nd != null) Pair(next, setting, "ND", NdSaid(s.Maker, s.Nd), What.Nd, k, dim, White, 10.5f, 19);

            // The timecode is centred in the top bar and turns red while recording.
            Say(0.5f * w, s.Top + 0.5f * (bar - 24 * k * 1.2f), s.Clock, 24 * k, s.Rec ? RecRed : White, 0);

            // The battery icon at the far right: a frame, a nub on its right, and a fill sized to
            // the charge, red below 15%.
            float right = w - 22 * k, cellWide = 30 * k, cellHigh = 15 * k;
            float cellTop = s.Top + 0.5f * bar - 0.5f * cellHigh;
            Frame(new Rect(right - cellWide, cellTop, cellWide, cellHigh), Mathf.Max(1, k), White);
            Box(new Rect(right, cellTop + 4 * k, 3 * k, cellHigh - 8 * k), White);
            if (charge >= 0) Box(new Rect(right - cellWide + 3 * k, cellTop + 3 * k, (cellWide - 6 * k) * Mathf.Clamp01(charge), cellHigh - 6 * k), charge < 0.15f ? RecRed : White);

            right -= cellWide + 8 * k;
            // The percentage goes left of the icon; from here on, right moves leftward.
            right -= Say(right, s.Top + 0.5f * (bar - 15 * k * 1.2f), charge >= 0 ? Mathf.RoundToInt(charge * 100) + "%" : "DC", 15 * k, White, 1) + mark;

            // Tint, WB and ISO are right-aligned by hand. widest is the wider of label and value,
            // and each pair is drawn that far left of right.
            float widest = Mathf.Max(Width("TINT", 10.5f * k, false), Width(TintSaid(s.Maker, s.Tint), 19 * k));
            Pair(right - widest, setting, "TINT", TintSaid(s.Maker, s.Tint), What.Tint, k, dim, White, 10.5f, 19);
            right -= widest + mark;
            widest = Mathf.Max(Width("WB", 10.5f * k, false), Width(Kelvin(s.Kelvin), 19 * k));
            Pair(right - widest, setting, "WB", Kelvin(s.Kelvin), What.Balance, k, dim, White, 10.5f, 19);
            right -= widest + mark;
            widest = Mathf.Max(Width("ISO", 10.5f * k, false), Width(Mathf.RoundToInt(s.Speed).ToString(CultureInfo.InvariantCulture), 19 * k));
            Pair(right - widest, setting, "ISO", Mathf.RoundToInt(s.Speed).ToString(CultureInfo.InvariantCulture), What.Speed, k, dim, White, 10.5f, 19);

            var hist = new Rect(18 * k, s.Bottom - 74 * k, 150 * k, 56 * k);
            Histogram(hist, new Color(0, 0, 0, 0.55f), new Color(1, 1, 1, 0.85f), White, false);

            float left = hist.xMax + 16 * k, mediaLine = s.Bottom - 58 * k;
            Value(left, mediaLine - 16 * k, s.Format + "  ·  " + s.Body.Codec, 11.5f * k, dim, What.Format, edge: Edge.Shadow, bold: false);
            float media = s.MediaMinutes;
            // Remaining media as h:mm:ss, capped at 359999 s (99:59:59). 90.5 minutes gives 5430
            // s, shown as "1:30:30".
            int seconds = media < 0 ? 0 : (int)Mathf.Min(media * 60, 359999);
            Say(left, mediaLine + 2 * k, "CFE 1   " + (media < 0 ? "--:--:--"
                : seconds / 3600 + ":" + (seconds / 60 % 60).ToString("00") + ":" + (seconds % 60).ToString("00")),
                17 * k, White, edge: Edge.Shadow);

            // A record button made of three concentric discs; standby adds a red centre dot.
            float mid = 0.5f * w, wheel = s.Bottom - 40 * k;
            Dot(mid, wheel, 52 * k, new Color(0, 0, 0, 0.55f));
            Dot(mid, wheel, 46 * k, s.Rec ? RecRed : new Color(0.85f, 0.85f, 0.85f, 1));
            Dot(mid, wheel, 40 * k, s.Rec ? new Color(0.75f, 0.08f, 0.06f, 1) : new Color(0.12f, 0.12f, 0.12f, 1));
            if (!s.Rec)
                Dot(mid, wheel, 18 * k, RecRed);

            float corner = w - 18 * k, shelf = s.Bottom - 74 * k;
            int mode = Tool;
            string sign = mode == 4 ? "ZEBRA " + Mathf.RoundToInt(ZebraLevel * 100) + "%" : "FALSE COLOR";
            // Chips are right-aligned in a row: the tool chip at the corner, then LUT, then focus,
            // each placed its width plus 8k left of the one before.
            float lutRight = corner - (Chip(corner, shelf, sign, mode != 0, What.Tool, k) + 8 * k);
            Chip(lutRight - (Chip(lutRight, shelf, "LUT", s.Laid, What.Look, k) + 8 * k), shelf, "FOCUS", Peaking, What.Peaking, k);
            // Audio meters drawn empty at the bottom right.
            Meters(w - 18 * k - 150 * k, s.Bottom - 40 * k, 150 * k, 22 * k, k);

            if (s.Doing.Length > 0)
                Say(w * 0.5f, s.Top + bar + 8 * k, s.Doing, 12.5f * k, new Color(1, 1, 1, 0.75f), 0, Edge.Shadow);
        }

        /// <summary>
        /// A clickable badge right-aligned at right: white with black text when on, dark with a
        /// faint outline when off. It registers its whole box as a hot and returns its width.
        /// </summary>
        static float Chip(float right, float y, string text, bool on, What what, float k)
        {
            float size = 11.5f * k, wide = Width(text, size) + 14 * k, high = size * 1.2f + 8 * k;
            var at = new Rect(right - wide, y, wide, high);
            Box(at, on ? new Color(1, 1, 1, 0.92f) : new Color(0, 0, 0, 0.55f));
            if (!on) Frame(at, Mathf.Max(1, k), new Color(1, 1, 1, 0.6f));
            Say(at.x + 7 * k, at.y + 4 * k, text, size, on ? Color.black : White);
            hots.Add(new Hot { Where = at, What = what });
            return wide;
        }

        // --- Canon Cinema EOS ---
        static void Canon(Shown s)
        {
            float k = s.K, w = s.Wide, size = 15 * k, right = w - 18 * k;
            float column = 18 * k, lines = s.Top + 10 * k;
            Edge edge = Edge.Outline;

            // A green media-slot badge with a black letter.
            var slot = new Rect(column, lines + 1 * k, Width("A", size * 0.85f) + 8 * k, size * 1.1f);
            Box(slot, new Color(0.2f, 0.75f, 0.3f, 1));
            Say(slot.x + 4 * k, lines + 1.5f * k, "A", size * 0.85f, Color.black, edge: Edge.None);
            float afterSlot = slot.xMax + 6 * k;
            // Remaining minutes as "N min", followed directly by the codec in smaller text.
            Say(afterSlot + Say(afterSlot, lines, Minutes(s.MediaMinutes).Replace("min", " min"), size, White, edge: edge) + 12 * k,
                lines + 2 * k, s.Body.Codec, size * 0.75f, White, edge: edge);
            Say(0.5f * w, lines, s.Rec ? "● REC" : "STBY", size, s.Rec ? RecRed : White, 0, edge);
            // Charge becomes a time at 200 minutes for a full charge, so half charge reads "100
            // min".
            float end = right - (Say(right, lines, charge >= 0 ? Mathf.RoundToInt(charge * 200) + " min" : "DC IN", size,
                charge >= 0 && charge < 0.15f ? RecRed : White, 1, edge) + 16 * k);
            // Timecode with R while recording and P otherwise; the rate sits to its left.
            end -= Say(end, lines, s.Clock + (s.Rec ? " R" : " P"), size, White, 1, edge) + 16 * k;
            Value(end, lines, RateSaid(s.Maker, s.Rate) + "P", size, White, What.Rate, 1, edge);

            float next = lines + 26 * k, mark = 23 * k;
            Say(column, next, Mathf.RoundToInt(s.Lens) + " mm", size, White, edge: edge); next += mark;
            Say(column, next, Metres(s.Focus), size, s.Sharp ? White : Amber, edge: edge); next += mark;
            Say(column, next, s.Manual ? "MF" : "AF", size, White, edge: edge); next += mark;
            // The log label comes from comparing the recorded setting with 9 and 5; any other
            // value reads BT.709.
            bool log2 = Luts.recorded != null && Luts.recorded.Value == 9;
            bool log3 = Luts.recorded != null && Luts.recorded.Value == 5;
            Say(column, next, log2 ? "C.Log2" : log3 ? "C.Log3" : "BT.709", size, White, edge: edge); next += mark;
            Value(column, next, s.Laid ? "LUT BT.709" : "LUT OFF", size, White, What.Look, edge: edge); next += mark;
            Value(column, next, Tool == 4 ? "ZEBRA " + Mathf.RoundToInt(ZebraLevel * 100) + "%" : "ZEBRA OFF", size,
                Tool == 4 ? Amber : White, What.Tool, edge: edge); next += mark;
            Value(column, next, Peaking ? "PEAKING 1" : "PEAKING OFF", size, Peaking ? Amber : White, What.Peaking, edge: edge);
            Value(right, lines + 26 * k, s.Format, size, White, What.Format, 1, edge);
            Say(right, lines + 49 * k, "YCC422 10 bit", size, White, 1, edge);

            // slate is the bottom row, and the meter row sits 26k above it.
            float slate = s.Bottom - 28 * k, meterRow = slate - 26 * k;

            // the exposure meter, graded in thirds of a stop from -2 to +2
            float travel = 120 * k, middle = 0.5f * w, thin = Mathf.Max(1, Mathf.Round(k));
            // The clip name is fixed text.
            Say(column, slate - 26 * k, "A001C001", size, White, edge: edge);
            Box(new Rect(middle - travel, meterRow + 8 * k, 2 * travel, thin), White);
            // Thirteen ticks, one per third of a stop, longer at whole stops. i·travel/6 puts ±6
            // at ±travel, so one stop spans travel/2.
            for (int i = -6; i <= 6; i++)
            {
                float tall = (i % 3 == 0 ? 8 : 4) * k;
                Box(new Rect(middle + i * travel / 6 - 0.5f * thin, meterRow + 8 * k - tall, thin, tall), White);
            }
            Say(middle - travel - 6 * k, meterRow, "-", size, White, 1, edge: edge);
            Say(middle + travel + 6 * k, meterRow, "+", size, White, -1, edge: edge);
            // NaN means there's no reading. The marker moves travel/2 per stop, clamped to ±2.2,
            // and turns amber beyond ±2.
            float reading = running != null ? running.scope.Reading : float.NaN;
            if (!float.IsNaN(reading))
                Box(new Rect(middle + Mathf.Clamp(reading, -2.2F, 2.2F) * travel / 2 - 2 * k, meterRow + 11 * k, 4 * k, 9 * k),
                    Mathf.Abs(reading) > 2 ? Amber : White);

            float balanceX = 0.22f * w, kelvinWide = Value(balanceX, slate, Kelvin(s.Kelvin), size, White, What.Balance, edge: edge);
            Value(balanceX + kelvinWide + 8 * k, slate, TintSaid(s.Maker, s.Tint), size, White, What.Tint, edge: edge);
            if (s.Body.Nd != null)
                Value(0.38f * w, slate, NdSaid(s.Maker, s.Nd), size, White, What.Nd, edge: edge);
            Value(0.54f * w, slate, IrisSaid(s.Maker, s.Iris), size, White, What.Iris, edge: edge);
            Value(0.64f * w, slate, "ISO " + Mathf.RoundToInt(s.Speed), size, White, What.Speed, edge: edge);
            Value(right, slate, ShutterSaid(s), size, White, What.Shutter, 1, edge: edge);

            // The waveform sits above the bottom right, traced in pale green.
            Waveform(new Rect(right - 150 * k, slate - 104 * k, 150 * k, 72 * k), new Color(0, 0, 0, 0.45f), new Color(0.75f, 1, 0.75f, 1));
            if (s.Doing.Length > 0)
                Say(w * 0.5f, lines + 26 * k, s.Doing, 12.5f * k, new Color(1, 1, 1, 0.75f), 0, edge);
        }

        // --- Panasonic VariCam ---
        static void Panasonic(Shown s)
        {
            float k = s.K, w = s.Wide, size = 13.5f * k, left = 16 * k, gap = 16 * k;
            float right = w - 16 * k, top = s.Top + 8 * k;
            Edge edge = Edge.Outline;
            var c = CultureInfo.InvariantCulture;

            // The top row runs left to right with a fixed gap after each item; the recording dot
            // and remaining minutes come last.
            float next = left + Say(left, top, "A001C003", size, White, edge: edge) + gap;
            next += Value(next, top, s.Format, size, White, What.Format, edge: edge) + gap;
            next += Value(next, top, RateSaid(s.Maker, s.Rate) + "p", size, White, What.Rate, edge: edge) + gap;
            next += Value(next, top, s.Laid ? "V-709" : "V-Log", size, White, What.Look, edge: edge) + gap;
            next += Say(next, top, s.Body.Codec, size, White, edge: edge) + gap;
            Dot(next + 4 * k, top + 0.6f * size, 8 * k, s.Rec ? RecRed : White);
            Say(next + 12 * k, top, Minutes(s.MediaMinutes), size, White, edge: edge);
            // Charge as 12.0–16.8 V, right-aligned, with the timecode to its left.
            float end = right - (Say(right, top, charge >= 0 ? (12 + 4.8f * charge).ToString("0.0", c) + "V" : "DC IN", size,
                charge >= 0 && charge < 0.15f ? RecRed : White, 1, edge) + gap);
            Say(end, top, "TC " + s.Clock, size, White, 1, edge);
            Value(right, top + 24 * k, Tool == 4 ? "ZEBRA " + Mathf.RoundToInt(ZebraLevel * 100) + "%" : "ZEBRA OFF", size,
                Tool == 4 ? Amber : White, What.Tool, 1, edge);
            Value(right, top + 46 * k, Peaking ? "PEAKING" : "PEAKING OFF", size, Peaking ? Amber : White, What.Peaking, 1, edge);

            float bottomRow = s.Bottom - 24 * k;
            // The bottom row holds rate, shutter, ISO, white balance with tint right beside it,
            // iris, focus distance and lens.
            next = left + Value(left, bottomRow, RateSaid(s.Maker, s.Rate) + "fps", size, White, What.Rate, edge: edge) + gap;
            next += Value(next, bottomRow, ShutterSaid(s), size, White, What.Shutter, edge: edge) + gap;
            next += Value(next, bottomRow, "ISO" + Mathf.RoundToInt(s.Speed), size, White, What.Speed, edge: edge) + gap;
            next += Value(next, bottomRow, "A" + Kelvin(s.Kelvin), size, White, What.Balance, edge: edge);
            next += Value(next, bottomRow, TintSaid(s.Maker, s.Tint), size, White, What.Tint, edge: edge) + gap;
            next += Value(next, bottomRow, IrisSaid(s.Maker, s.Iris), size, White, What.Iris, edge: edge) + gap;
            next += Say(next, bottomRow, Metres(s.Focus).Replace(" ", ""), size, s.Sharp ? White : Amber, edge: edge) + gap;
            Say(next, bottomRow, s.Lens.ToString("0.0", c) + "mm", size, White, edge: edge);
            // ND is right-aligned and always clickable; every Maker.Panasonic body in All has an
            // ND list.
            Value(right, bottomRow, NdSaid(s.Maker, s.Nd), size, White, What.Nd, 1, edge: edge);

            // The meter reading in stops with a sign: 0.5 reads "+0.5STOP" and -1.2 reads
            // "-1.2STOP".
            float reading = running != null ? running.scope.Reading : float.NaN;
            if (!float.IsNaN(reading))
                Say(0.5f * w, bottomRow - 24 * k, (reading >= 0 ? "+" : "") + reading.ToString("0.0", c) + "STOP", size, White, 0, edge);

            Waveform(new Rect(right - 150 * k, bottomRow - 100 * k, 150 * k, 72 * k), new Color(0, 0, 0, 0.45f), White);
            if (s.Doing.Length > 0)
                Say(w * 0.5f, top + 24 * k, s.Doing, 12 * k, new Color(1, 1, 1, 0.75f), 0, edge);
        }

        // --- Fujifilm ---
        static void Fujifilm(Shown s)
        {
            float k = s.K, w = s.Wide, size = 15 * k, left = 18 * k, right = w - 18 * k;
            float top = s.Top + 10 * k;
            Edge edge = Edge.Outline;
            var c = CultureInfo.InvariantCulture;

            // The tag box fits the wider of format and rate at 11k plus a 12k margin; both are
            // centred in it and clickable.
            float wide = Mathf.Max(Width(s.Format, 11 * k), Width(RateSaid(s.Maker, s.Rate), 11 * k)) + 12 * k;
            var tag = new Rect(left, top, wide, 30 * k);
            Box(tag, new Color(0, 0, 0, 0.45f));
            Frame(tag, Mathf.Max(1, k), White);
            Value(tag.center.x, top + 2 * k, s.Format, 11 * k, White, What.Format, 0);
            Value(tag.center.x, top + 15 * k, RateSaid(s.Maker, s.Rate), 11 * k, White, What.Rate, 0);
            Say(tag.xMax + 10 * k, top + 7 * k, s.Body.Codec, size * 0.85f, White, edge: edge);
            float media = s.MediaMinutes;
            // While recording this shows elapsed mission time; otherwise remaining media as h m s,
            // or "--" when unknown.
            Say(0.5f * w, top + 4 * k, s.Rec ? "● " + Hms(s.Seconds) : media < 0 ? "--" : Hms(media * 60d), size,
                s.Rec ? RecRed : White, 0, edge);

            float next = top + 2 * k, step = 26 * k;
            Value(right, next, "WB " + Kelvin(s.Kelvin), size, White, What.Balance, 1, edge); next += step;
            // The log label follows recorded values 10 and 8, with the standard name for anything
            // else.
            bool flog2 = Luts.recorded != null && Luts.recorded.Value == 10;
            bool flog = Luts.recorded != null && Luts.recorded.Value == 8;
            Say(right, next, flog2 ? "F-Log2" : flog ? "F-Log" : "PROVIA", size, White, 1, edge); next += step;
            // Amber when a LUT is laid on; a click opens the look list.
            Value(right, next, "VIEW ASSIST", size, s.Laid ? Amber : White, What.Look, 1, edge); next += step;
            Value(right, next, Tool == 4 ? "ZEBRA " + Mathf.RoundToInt(ZebraLevel * 100) + "%" : "ZEBRA OFF", size,
                Tool == 4 ? Amber : White, What.Tool, 1, edge); next += step;
            Value(right, next, Peaking ? "PEAK" : "PEAK OFF", size, Peaking ? Amber : White, What.Peaking, 1, edge);

            // the exposure scale down the left side, three stops each way, and the two audio channels beside it
            float centre = 0.5f * (s.Top + s.Bottom), reach = 0.36f * (s.Bottom - s.Top), thin = Mathf.Max(1, Mathf.Round(k));
            // reach is 36% of the picture height each way from its middle.
            Box(new Rect(left + 8 * k, centre - reach, thin, 2 * reach), White);
            // Nineteen ticks, one per third of a stop, so ±9 spans ±3 stops. Whole stops get
            // longer ticks and a number, and positive i goes upward.
            for (int i = -9; i <= 9; i++)
            {
                float tick = (i % 3 == 0 ? 8 : 4) * k;
                Box(new Rect(left + 8 * k, centre - i * reach / 9 - 0.5f * thin, tick, thin), White);
                if (i % 3 == 0)
                    Say(left - 2 * k, centre - i * reach / 9 - 6 * k, Mathf.Abs(i / 3).ToString(c), 10 * k, White, 1, edge, false);
            }
            float reading = running != null ? running.scope.Reading : float.NaN;
            // The marker moves reach/3 per stop, upward for positive readings, clamped to ±3.2
            // stops.
            if (!float.IsNaN(reading))
                Box(new Rect(left + 8 * k - 6 * k, centre - Mathf.Clamp(reading, -3.2f, 3.2f) * reach / 3 - 1.5f * k, 12 * k, 3 * k), Amber);
            // Two audio channels drawn empty, labelled L and R.
            for (int i = 0; i < 2; i++)
            {
                var channel = new Rect(left + 26 * k + i * 9 * k, centre - reach, 6 * k, 2 * reach);
                Box(channel, new Color(0, 0, 0, 0.35f));
                Frame(channel, thin, new Color(1, 1, 1, 0.5f));
                Say(channel.center.x, channel.yMax + 2 * k, i == 0 ? "L" : "R", 10 * k, White, 0, edge, false);
            }

            float bottom = s.Bottom - 28 * k;
            Say(0.3f * w, bottom - 26 * k, "TC:" + s.Clock, size, White, 0, edge);
            var mode = new Rect(left, bottom, Width("M", size) + 8 * k, size * 1.15f);
            Box(mode, White);
            Say(mode.x + 4 * k, bottom, "M", size, Color.black);
            Say(0.22f * w, bottom + 3 * k, "SS", 10 * k, White, -1, edge, false);
            Value(0.22f * w + 18 * k, bottom, ShutterSaid(s), size, White, What.Shutter, edge: edge);
            Say(0.34f * w, bottom + 3 * k, "F", 10 * k, White, -1, edge, false);
            // The iris as a bare number beside its F label.
            Value(0.34f * w + 10 * k, bottom, s.Iris.ToString(s.Iris < 10 ? "0.0" : "0", c), size, White, What.Iris, edge: edge);
            // The exposure-compensation text is fixed.
            Say(0.44f * w, bottom, "±0.0", size, White, edge: edge);
            Say(0.53f * w, bottom + 3 * k, "ISO", 10 * k, White, -1, edge, false);
            Value(0.53f * w + 24 * k, bottom, Mathf.RoundToInt(s.Speed).ToString(c), size, White, What.Speed, edge: edge);
            // Battery icon at the bottom right.
            Battery(right - 34 * k, bottom + 1 * k, 34 * k, 15 * k, k);
            Histogram(new Rect(right - 130 * k, bottom - 82 * k, 130 * k, 66 * k), new Color(0, 0, 0, 0.3f), new Color(1, 1, 1, 0.8f), White, false);

            if (s.Doing.Length > 0)
                Say(w * 0.5f, top + 28 * k, s.Doing, 12.5f * k, new Color(1, 1, 1, 0.75f), 0, edge);
        }

        // --- Nikon ---
        static void Nikon(Shown s)
        {
            float k = s.K, w = s.Wide, bar = 30 * k, size = 15 * k, under = s.Top + bar + 8 * k;
            Edge edge = Edge.Outline;
            var c = CultureInfo.InvariantCulture;

            // Opaque bars at top and bottom; high and low centre a line of text in each.
            Box(new Rect(0, s.Top, w, bar), new Color(0, 0, 0, 0.92f));
            Box(new Rect(0, s.Bottom - bar, w, bar), new Color(0, 0, 0, 0.92f));
            float high = s.Top + 0.5f * (bar - size * 1.2f), low = s.Bottom - bar + 0.5f * (bar - size * 1.2f);

            // recording draws a red frame round the picture
            if (s.Rec)
                Frame(new Rect(0, s.Top + bar, w, s.Bottom - s.Top - 2 * bar), Mathf.Max(2, Mathf.Round(4 * k)), new Color(0.9f, 0.1f, 0.1f, 0.9f));
            // The lamp is red while recording and grey on standby.
            Dot(18 * k, s.Top + 0.5f * bar, 10 * k, s.Rec ? RecRed : new Color(0.45f, 0.45f, 0.45f, 1));
            Say(28 * k, high, s.Rec ? "REC" : "STBY", size, s.Rec ? White : Dim);
            // Elapsed time as minutes and seconds, with minutes not wrapped: 3725 s reads
            // "62m05s".
            int seconds = (int)s.Seconds;
            Say(0.5f * w, high, (seconds / 60).ToString("00", c) + "m" + (seconds % 60).ToString("00", c) + "s", size, White, 0);
            float media = s.MediaMinutes;
            // Media as hours and minutes in brackets: 130.5 minutes reads "[2h10m]".
            Say(w - 14 * k, high, "[" + (media < 0 ? "--" : Mathf.FloorToInt(media / 60) + "h" + Mathf.FloorToInt(media % 60).ToString("00", c) + "m") + "]",
                size, White, 1);

            float next = 14 * k;
            var mode = new Rect(next, under, Width("M", size) + 8 * k, size * 1.15f);
            Frame(mode, Mathf.Max(1, k), White);
            Say(mode.x + 4 * k, under, "M", size, White, edge: edge);
            next = mode.xMax + 14 * k;
            next += Say(next, under, s.Manual ? "MF" : "AF-F", size, White, edge: edge) + 14 * k;
            Value(next, under, "WB K" + Mathf.RoundToInt(s.Kelvin), size, White, What.Balance, edge: edge);

            float right = w - 14 * k, line = under, step = 24 * k;
            // The rate is right-aligned, with the format just left of it on the same line.
            float rateWide = Value(right, line, RateSaid(s.Maker, s.Rate), size, White, What.Rate, 1, edge);
            Value(right - rateWide - 10 * k, line, s.Format, size, White, What.Format, 1, edge); line += step;
            Say(right, line, s.Body.Codec, size, White, 1, edge); line += step;
            // The log label follows the recorded setting: 11 reads N-Log, anything else SD.
            Say(right, line, Luts.recorded != null && Luts.recorded.Value == 11 ? "N-Log" : "SD", size, White, 1, edge); line += step;
            Value(right, line, s.Laid ? "VIEW ASSIST" : "VIEW ASSIST OFF", size, s.Laid ? Amber : White, What.Look, 1, edge); line += step;
            Value(right, line, Tool == 4 ? "ZEBRA " + Mathf.RoundToInt(ZebraLevel * 100) : "ZEBRA OFF", size,
                Tool == 4 ? Amber : White, What.Tool, 1, edge); line += step;
            Value(right, line, Peaking ? "PEAKING" : "PEAKING OFF", size, Peaking ? Amber : White, What.Peaking, 1, edge);

            Say(14 * k, low, "A", size, White);
            // Twelve blocks, the last two brighter; they show no level.
            for (int i = 0; i < 12; i++)
                Box(new Rect(32 * k + i * 7 * k, low + 3 * k, 5 * k, size * 0.8f), new Color(1, 1, 1, i >= 10 ? 0.35f : 0.22f));
            Value(0.4f * w, low, ShutterSaid(s), size, White, What.Shutter, 0);
            Value(0.52f * w, low, IrisSaid(s.Maker, s.Iris), size, White, What.Iris, 0);
            Value(0.63f * w, low, "ISO " + Mathf.RoundToInt(s.Speed), size, White, What.Speed, 0);
            Battery(right - 34 * k, low + 1 * k, 34 * k, 15 * k, k);

            if (s.Doing.Length > 0)
                Say(w * 0.5f, under + 2 * k, s.Doing, 12.5f * k, new Color(1, 1, 1, 0.75f), 0, edge);
        }

        // --- Panasonic LUMIX ---
        static void Lumix(Shown s)
        {
            float k = s.K, w = s.Wide, bar = 30 * k, size = 15 * k, small = 11 * k, gap = 13 * k;
            Edge edge = Edge.Outline;
            var c = CultureInfo.InvariantCulture;

            Box(new Rect(0, s.Top, w, bar), new Color(0, 0, 0, 0.92f));
            Box(new Rect(0, s.Bottom - bar, w, bar), new Color(0, 0, 0, 0.92f));
            float high = s.Top + 0.5f * (bar - size * 1.2f), low = s.Bottom - bar + 0.5f * (bar - size * 1.2f);
            // drop lowers small text so it shares a baseline with the larger text.
            float drop = 0.45f * (size - small);

            // the format's name is its resolution, then its sensor area
            int space = s.Format.LastIndexOf(' ');
            // Split at the last space, so "C4K APS-C" gives C4K and APS-C. A name with no space is
            // all resolution, with area FULL.
            string res = space > 0 ? s.Format.Substring(0, space) : s.Format;
            string area = space > 0 ? s.Format.Substring(space + 1) : "FULL";
            // V-LOG is shown when the recorded setting is 4.
            bool vlog = Luts.recorded != null && Luts.recorded.Value == 4;

            float next = 14 * k + Value(14 * k, high, (vlog ? "V-LOG" : "STD.") + (s.Laid ? "  LUT" : ""), size, White, What.Look) + 2 * gap;
            next += Say(next, high, "MOV", size, White) + gap;
            next += Value(next, high, res, size, White, What.Format) + 0.6f * gap;
            // The codec comes from the chosen format when it has one, so it changes with the
            // format.
            next += Say(next, high + drop, s.Writes, small, White) + 0.6f * gap;
            next += Value(next, high, RateSaid(s.Maker, s.Rate), size, White, What.Rate) + gap;
            next += Say(next, high, area, size, White) + gap;
            next += Say(next, high, s.Manual ? "MF" : "AFC", size, White) + gap;
            Value(next, high, "WB " + Kelvin(s.Kelvin), size, White, What.Balance);

            float right = w - 14 * k;
            // Peaking and zebra are right-aligned at the top right, with peaking outermost.
            float end = right - Value(right, high, Peaking ? "PEAK" : "PEAK OFF", size, Peaking ? Amber : White, What.Peaking, 1) - gap;
            Value(end, high, Tool == 4 ? "ZEBRA1 " + Mathf.RoundToInt(ZebraLevel * 100) + "%" : "ZEBRA OFF", size,
                Tool == 4 ? Amber : White, What.Tool, 1);

            Dot(18 * k, s.Bottom - 0.5f * bar, 11 * k, s.Rec ? RecRed : Green);
            next = 34 * k + Say(34 * k, low, "M", size, White) + 1.5f * gap;
            next += Value(next, low, ShutterSaid(s), size, White, What.Shutter) + gap;
            next += Value(next, low, IrisSaid(s.Maker, s.Iris), size, White, What.Iris) + gap;
            next += Say(next, low, "±0", size, White) + gap;
            next += Say(next, low + drop, "ISO", small, White) + 3 * k;
            Value(next, low, Mathf.RoundToInt(s.Speed).ToString(c), size, White, What.Speed);
            Battery(right - 34 * k, low + 1 * k, 34 * k, 15 * k, k);

            float media = s.MediaMinutes;
            // Remaining media: an hour or more as h and mm (130.5 → "2h10m"), less as m and ss
            // (45.25 → "45m15s"), unknown as "--m--s".
            string remaining = media < 0 ? "--m--s"
                : media >= 60 ? Mathf.FloorToInt(media / 60) + "h" + Mathf.FloorToInt(media % 60).ToString("00", c) + "m"
                : Mathf.FloorToInt(media) + "m" + Mathf.FloorToInt(media * 60 % 60).ToString("00", c) + "s";
            // Starts just left of the battery icon.
            end = right - 34 * k - gap;
            end -= Say(end, low, remaining, size, White, 1) + gap;

            // its card slots, one on the S9 and two on the others
            float slot = Width("2", small) + 6 * k;
            // One slot when the name ends in " S9", two otherwise. Counting down places "2" first,
            // at the right, and "1" to its left.
            for (int i = s.Body.Name.EndsWith(" S9", StringComparison.Ordinal) ? 0 : 1; i >= 0; i--)
            {
                var card = new Rect(end - slot, low + 1 * k, slot, size * 1.1f);
                Frame(card, Mathf.Max(1, k), White);
                Say(card.x + 3 * k, low + drop, (i + 1).ToString(c), small, White);
                end -= slot + 8 * k;
            }

            int seconds = (int)s.Seconds;
            // Elapsed time with leading units dropped: 5 s reads "5s", 75 s "1m15s", 3725 s
            // "1h02m05s".
            string taken = (seconds >= 3600 ? seconds / 3600 + "h" : "")
                + (seconds >= 60 ? (seconds / 60 % 60).ToString(seconds >= 3600 ? "00" : "0", c) + "m" : "")
                + (seconds % 60).ToString(seconds >= 60 ? "00" : "0", c) + "s";
            // Timecode and elapsed time stacked just above the bottom bar.
            Say(14 * k, s.Bottom - bar - 2.6f * size, "TC " + s.Clock, small + 1 * k, White, edge: edge);
            Say(14 * k, s.Bottom - bar - 1.4f * size, taken, size, White, edge: edge);

            // Printed as "+0.5 Stop", centred above the bottom bar.
            float reading = running != null ? running.scope.Reading : float.NaN;
            if (!float.IsNaN(reading))
                Say(0.5f * w, s.Bottom - bar - 1.6f * size, (reading >= 0 ? "+" : "") + reading.ToString("0.0", c) + " Stop", size, White, 0, edge);

            // A waveform with a green frame above the bottom right.
            var trace = new Rect(right - 150 * k, s.Bottom - bar - 92 * k, 150 * k, 72 * k);
            Waveform(trace, new Color(0, 0, 0, 0.45f), White);
            Frame(trace, Mathf.Max(1, k), Green);

            if (s.Doing.Length > 0)
                Say(w * 0.5f, s.Top + bar + 10 * k, s.Doing, 12.5f * k, new Color(1, 1, 1, 0.75f), 0, edge);
        }

        /// <summary>
        /// Formats seconds as an optional h, then mm m and ss s, clamped to 0–359999. 3725 gives
        /// "1h02m05s" and 65 gives "01m05s".
        /// </summary>
        static string Hms(double seconds)
        {
            int t = (int)Math.Max(0, Math.Min(seconds, 359999));
            return (t >= 3600 ? t / 3600 + "h" : "") + (t / 60 % 60).ToString("00") + "m" + (t % 60).ToString("00") + "s";
        }

        /// <summary>
        /// A w × h battery outline at x, y with a nub outside its right edge and a fill
        /// proportional to the charge, red below 15%. There is no fill when the charge is unknown.
        /// </summary>
        static void Battery(float x, float y, float w, float h, float k)
        {
            Frame(new Rect(x, y, w, h), Mathf.Max(1, k), White);
            Box(new Rect(x + w, y + 0.28f * h, 3 * k, 0.44f * h), White);
            if (charge >= 0)
                Box(new Rect(x + 3 * k, y + 3 * k, (w - 6 * k) * Mathf.Clamp01(charge), h - 6 * k), charge < 0.15f ? RecRed : White);
        }

        // the meter's histogram; with posts, the share crushed on the left and clipped on the right
        static void Histogram(Rect r, Color back, Color bars, Color edge, bool posts)
        {
            Box(r, back);
            var meter = running != null ? running.scope : null;
            if (meter != null)
            {
                // Bars are scaled to the tallest bin; the tiny floor keeps an all-zero meter from
                // dividing by zero.
                float most = 0.0001f;
                foreach (var v in meter.Bins) most = Mathf.Max(most, v);
                // With posts, 8 px is kept on each side for them; otherwise 2 px.
                float span = r.width - (posts ? 16 : 4);
                float x = r.x + (posts ? 8 : 2), step = span / meter.Bins.Length;
                for (int i = 0; i < meter.Bins.Length; i++)
                {
                    float h = (r.height - 4) * Mathf.Clamp01(meter.Bins[i] / most);
                    // Bars under half a pixel tall are skipped.
                    if (h >= 0.5f)
                        Box(new Rect(x + i * step, r.yMax - 2 - h, Mathf.Max(1, step), h), bars);
                }
                if (posts)
                {
                    // The left post rises with the Floor share and the right with the worst
                    // channel's clipped share. 25% fills the full height, so 5% rises a fifth of
                    // the way.
                    float clip = Mathf.Max(meter.ClipRed, Mathf.Max(meter.ClipGreen, meter.ClipBlue));
                    float under = (r.height - 4) * Mathf.Clamp01(meter.Floor / 0.25f);
                    float over = (r.height - 4) * Mathf.Clamp01(clip / 0.25f);
                    Box(new Rect(r.x + 1, r.yMax - 2 - under, 5, under), new Color(0.6f, 0.2f, 0.85f, 1));
                    Box(new Rect(r.xMax - 6, r.yMax - 2 - over, 5, over), new Color(0.95f, 0.15f, 0.12f, 1));
                }
            }
            Frame(r, 1, new Color(edge.r, edge.g, edge.b, 0.5f));
        }

        // the meter's waveform, redrawn into its texture only when the meter has read anew
        static void Waveform(Rect r, Color back, Color trace)
        {
            Box(r, back);
            var meter = running != null ? running.scope : null;
            var inside = new Rect(r.x + 3, r.y + 3, r.width - 6, r.height - 6);
            // Drawn only when Wave holds exactly WaveWide columns by 40 rows; otherwise just the
            // background and graticule appear.
            if (meter != null && meter.WaveWide > 0 && meter.Wave.Length == meter.WaveWide * 40)
            {
                int wide = meter.WaveWide, high = 40;
                // The texture is rebuilt when the meter's width changes, and waveRead is reset so
                // it is filled at once.
                if (wave == null || wave.width != wide)
                {
                    if (wave != null) Object.Destroy(wave);
                    wave = new Texture2D(wide, high, TextureFormat.RGBA32, false)
                    {
                        name = "Cinema Camera: waveform", wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear
                    };
                    waveRead = -1;
                }
                // Reads counts the meter's updates, so pixels are rebuilt only after a new read,
                // not on every repaint.
                if (waveRead != meter.Reads)
                {
                    waveRead = meter.Reads;
                    var pixels = new Color32[wide * high];
                    // Counts are scaled against a quarter of WaveHigh, at least 1. A count equal
                    // to that gives alpha 255, a quarter of it gives 60 + 195·0.5 ≈ 158, and zero
                    // stays transparent.
                    float full = Mathf.Max(1, meter.WaveHigh * 0.25f);
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        int n = meter.Wave[i];
                        pixels[i] = new Color32(255, 255, 255, (byte)(n == 0 ? 0 : Mathf.Clamp(60 + Mathf.RoundToInt(195 * Mathf.Sqrt(n / full)), 0, 255)));
                    }
                    wave.SetPixels32(pixels);
                    wave.Apply(false);
                }
                var was = GUI.color; GUI.color = trace;
                GUI.DrawTexture(inside, wave);
                GUI.color = was;
            }
            // Five graticule lines at quarters of the height, the top and bottom ones brighter.
            for (int i = 0; i <= 4; i++)
                Box(new Rect(inside.x, inside.yMax - inside.height * i / 4f, inside.width, 1),
                    new Color(1, 1, 1, i == 0 || i == 4 ? 0.35f : 0.18f));
            Frame(r, 1, new Color(1, 1, 1, 0.45f));
        }

        // two audio channels' level meters, standing empty
        static void Meters(float x, float y, float w, float h, float k)
        {
            // Two rows with a 2k gap between them, each with a number and 16 segments, the last
            // three brighter.
            float row = (h - 2 * k) / 2;
            for (int i = 0; i < 2; i++)
            {
                float top = y + i * (row + 2 * k);
                Say(x, top - 1 * k, (i + 1).ToString(CultureInfo.InvariantCulture), row * 0.95f, White, -1, Edge.Shadow);
                for (int j = 0; j < 16; j++)
                    Box(new Rect(x + 12 * k + j * (w - 12 * k) / 16, top + 1 * k, (w - 12 * k) / 16 - 2 * k, row - 2 * k),
                        new Color(1, 1, 1, j >= 13 ? 0.35f : 0.22f));
            }
        }

        // --- the list a clicked value opens ---

        static void Add(string name, float value)
        {
            // Adds a row label together with the value Pick will apply for it.
            optionNames.Add(name);
            optionValues.Add(value);
        }

        // fills the list for one value and returns the row that is set now, or -1
        static int Options(What what, Shown s)
        {
            // Both lists are cleared first, so rows from another value never linger.
            optionNames.Clear();
            optionValues.Clear();
            var b = s.Body;
            var m = b.Maker;
            int now = -1;
            switch (what)
            {
                case What.Rate:
                    // Rate values are indices into Rates, matched against the rate setting's
                    // index; only rates RateHas allows are listed.
                    for (int i = 0; i < Rates.Length; i++)
                        if (RateHas(b, i)) Add(RateSaid(m, Rates[i]), i);
                    now = optionValues.IndexOf(rate != null ? rate.Value : 1);
                    break;
                case What.Shutter:
                    if (BySpeed(m))
                    {
                        // Speed-set shutters list speeds and match the stored value rounded to an
                        // integer.
                        foreach (var v in SpeedsOf(m)) Add(SpeedSaid(m, v), v);
                        now = optionValues.IndexOf(Mathf.Round(shutter != null ? shutter.Value : 48));
                    }
                    else
                    {
                        string said = ShutterSaid(s);
                        foreach (var a in AnglesOf(m))
                        {
                            // per is the 1/x speed an angle gives at this rate. Angles giving
                            // slower than about 1/24 or faster than 1/2000 are left out, so at 120
                            // fps 11.2° (about 1/3857) is dropped.
                            float per = 360 * s.Rate / a;
                            if (per < 23.5f || per > 2000.5f) continue;
                            Add(a.ToString(m == Maker.Canon ? "0.00" : m == Maker.Red || m == Maker.Blackmagic ? "0.#" : "0.0", CultureInfo.InvariantCulture)
                                + (m == Maker.Panasonic ? "deg" : "°"), a);
                            // The current row is found by text, compared with ShutterSaid's
                            // output, so the snapped angle is the one marked.
                            if (optionNames[optionNames.Count - 1] == said) now = optionNames.Count - 1;
                        }
                    }
                    break;
                case What.Speed:
                    // Speeds are labelled ISO or EI by maker, with Red and Blackmagic left bare;
                    // the current row is the rounded speed.
                    foreach (var v in b.Speeds)
                        Add((m == Maker.Canon || m == Maker.SonyFx || m == Maker.Fujifilm || m == Maker.Nikon || m == Maker.Lumix ? "ISO "
                            : m == Maker.Arri || m == Maker.Venice ? "EI " : "") + v, v);
                    now = optionValues.IndexOf(Mathf.Round(s.Speed));
                    break;
                case What.Nd:
                    if (b.Nd != null)
                    {
                        foreach (var v in b.Nd) Add(NdSaid(m, v), v);
                        // ND is matched after rounding to tenths. A body with no ND list gives no
                        // rows, which closes the list.
                        now = optionValues.IndexOf(Mathf.Round(s.Nd * 10) / 10);
                    }
                    break;
                case What.Iris:
                    foreach (var v in Stops) Add(IrisSaid(m, v), v);
                    now = optionValues.IndexOf(Mathf.Round(s.Iris * 10) / 10);
                    break;
                case What.Balance:
                    foreach (var v in Kelvins) Add(Kelvin(v), v);
                    now = optionValues.IndexOf(Mathf.Round(s.Kelvin));
                    break;
                case What.Tint:
                    foreach (var v in Tints) Add(TintSaid(m, v), v);
                    now = optionValues.IndexOf(Mathf.Round(s.Tint * 10) / 10);
                    break;
                // Format values are indices into Formats, and the current row is found by name.
                case What.Format:
                    for (int i = 0; i < b.Formats.Length; i++) Add(b.Formats[i].Name, i);
                    now = optionNames.IndexOf(s.Format);
                    break;
                // Values 0, 1 and 2 are tool setting values; the false-colour row is left out when
                // the maker has none.
                case What.Tool:
                    Add(m == Maker.Red ? "Tools off" : "Off", 0);
                    if (FalseColour(b) != 4)
                        Add(m == Maker.Red ? "Exposure (false colour)" : m == Maker.Arri ? "False Color" : "False color", 1);
                    Add(m == Maker.Canon || m == Maker.Panasonic ? "Zebra 1" : m == Maker.Lumix ? "ZEBRA1" : "Zebra", 2);
                    now = optionValues.IndexOf(tool != null ? tool.Value : 0);
                    break;
                case What.Look:
                    // Look rows are listed on first, then off, so the current row is 0 when a LUT
                    // is laid on and 1 when not.
                    Add(m == Maker.Venice || m == Maker.SonyFx ? "s709" : m == Maker.Fujifilm || m == Maker.Nikon ? "View assist on"
                        : m == Maker.Lumix ? "LUT View Assist on" : "LUT on", 1);
                    Add(m == Maker.Venice || m == Maker.SonyFx ? "S-Log3 (LUT off)" : m == Maker.Fujifilm || m == Maker.Nikon ? "View assist off"
                        : m == Maker.Lumix ? "LUT View Assist off" : "LUT off", 0);
                    now = s.Laid ? 0 : 1;
                    break;
            }
            return now;
        }

        /// <summary>
        /// Applies the value of row index from the list Options last filled; an index outside that
        /// list, or no body, does nothing.
        /// </summary>
        static void Pick(What what, int index)
        {
            if (index < 0 || index >= optionValues.Count) return;
            float v = optionValues[index];
            var b = Chosen;
            if (b == null) return;

            switch (what)
            {
                case What.Rate:
                    if (rate != null)
                    {
                        // a shutter set by angle keeps its angle at the new rate
                        float angle = 360 * Rates[Mathf.Clamp(rate.Value, 0, Rates.Length - 1)] / Mathf.Max(shutter != null ? shutter.Value : 48, 1);
                        // The angle above comes from the old rate and shutter before the rate
                        // changes. 24 fps at 48 is 180°, so picking 50 fps then sets the shutter
                        // to 100.
                        rate.Value = (int)v;
                        if (shutter != null && !BySpeed(b.Maker))
                            shutter.Value = 360 * Rates[(int)v] / Mathf.Max(angle, 1);
                    }
                    break;
                case What.Shutter:
                    // Speed-set makers store the speed directly; angle-set ones store 360 · rate /
                    // angle, so 180° at 24 fps stores 48.
                    if (shutter != null)
                        shutter.Value = BySpeed(b.Maker) ? v : 360 * Rates[Mathf.Clamp(rate != null ? rate.Value : 1, 0, Rates.Length - 1)] / v;
                    break;
                case What.Speed:
                    if (speed != null) speed.Value = v;
                    break;
                case What.Nd:
                    if (filter != null) filter.Value = v;
                    break;
                case What.Iris:
                    if (stop != null) stop.Value = v;
                    break;
                case What.Balance:
                    if (balance != null) balance.Value = v;
                    break;
                case What.Tint:
                    if (tint != null) tint.Value = v;
                    break;
                case What.Format:
                    // The format is stored by name under the body's key, where FormatOf finds it
                    // on the next draw.
                    if (mod != null) mod.Keep(KeyFor(b), b.Formats[(int)v].Name);
                    break;
                case What.Tool:
                    if (tool != null) tool.Value = (int)v;
                    break;
                case What.Look:
                    // Turning the look on sets strength to 1. If no LUT is chosen yet, it first
                    // picks the LUT named for the recorded curve, or for the body's curve when
                    // that name is missing. Turning it off sets strength to 0 and keeps the LUT
                    // choice.
                    if (v > 0.5f)
                    {
                        if (Luts.lutChoice != null && Luts.lutChoice.Value <= 0)
                        {
                            int i = Array.IndexOf(Luts.lutChoice.Options, Luts.CurveName(Luts.recorded != null ? Luts.recorded.Value : b.Curve) + " to Rec.709");
                            Luts.lutChoice.Value = i > 0 ? i : Array.IndexOf(Luts.lutChoice.Options, Luts.CurveName(b.Curve) + " to Rec.709");
                        }
                        if (Luts.strength != null) Luts.strength.Value = 1;
                    }
                    else if (Luts.strength != null) Luts.strength.Value = 0;
                    break;
            }
        }

        // the open list, in columns, beside the value it was opened from and in its maker's colours
        static void Picker(Shown s)
        {
            rows.Clear();
            if (open == What.None) return;
            int chosen = Options(open, s);
            // An empty list, such as ND on a body without one, closes at once.
            if (optionNames.Count == 0) { open = What.None; return; }

            float k = s.K, size = 14 * k, line = 22 * k, pad = 8 * k, wide = 0;
            foreach (var n in optionNames) wide = Mathf.Max(wide, Width(n, size));
            wide += 2 * pad;
            // Rows per column fill 55% of the screen height. At 1080 with k 1.5, 33 px rows give
            // 18 per column, so 25 options take two columns.
            int perColumn = Mathf.Max(1, Mathf.FloorToInt(Screen.height * 0.55f / line));
            int columns = (optionNames.Count + perColumn - 1) / perColumn;
            int tall = Mathf.Min(optionNames.Count, perColumn);
            float boxWide = wide * columns, boxHigh = line * tall + pad;
            // Centred on the clicked reading and clamped to 4 px inside the screen.
            float x = Mathf.Clamp(openFrom.center.x - 0.5f * boxWide, 4, Screen.width - boxWide - 4);
            // The list opens above a reading in the lower half of the screen and below one in the
            // upper half.
            float y = openFrom.center.y > 0.5f * Screen.height ? openFrom.yMin - boxHigh - 6 * k : openFrom.yMax + 6 * k;
            y = Mathf.Clamp(y, 4, Screen.height - boxHigh - 4);
            pickerBox = new Rect(x, y, boxWide, boxHigh);

            Color back, mark, markText;
            // Background, highlight and highlight-text colours per maker; the default case covers
            // Maker.Arri.
            switch (s.Maker)
            {
                case Maker.Venice:
                    back = new Color(0.08f, 0.08f, 0.08f, 0.95f); mark = Orange; markText = Color.black; break;
                case Maker.Red:
                    back = new Color(0.05f, 0.05f, 0.05f, 0.95f); mark = new Color(0.8f, 0.1f, 0.1f, 1); markText = White; break;
                case Maker.Blackmagic:
                    back = new Color(0.12f, 0.12f, 0.12f, 0.92f); mark = new Color(1, 0.55f, 0.1f, 1); markText = Color.black; break;
                case Maker.Canon:
                    back = new Color(0.1f, 0.1f, 0.1f, 0.92f); mark = new Color(0.85f, 0.15f, 0.15f, 1); markText = White; break;
                case Maker.SonyFx:
                    back = new Color(0.1f, 0.1f, 0.12f, 0.92f); mark = new Color(0.95f, 0.55f, 0.1f, 1); markText = Color.black; break;
                case Maker.Panasonic:
                    back = new Color(0.08f, 0.1f, 0.14f, 0.92f); mark = new Color(0.3f, 0.55f, 0.95f, 1); markText = White; break;
                case Maker.Fujifilm:
                    back = new Color(0.06f, 0.06f, 0.06f, 0.92f); mark = new Color(0.25f, 0.55f, 0.95f, 1); markText = White; break;
                case Maker.Nikon:
                    back = new Color(0.05f, 0.05f, 0.05f, 0.94f); mark = new Color(1, 0.85f, 0.1f, 1); markText = Color.black; break;
                case Maker.Lumix:
                    back = new Color(0.12f, 0.12f, 0.12f, 0.94f); mark = new Color(0.86f, 0.86f, 0.86f, 1); markText = Color.black; break;
                default:
                    back = new Color(0.12f, 0.12f, 0.12f, 0.94f); mark = Amber; markText = Color.black; break;
            }

            Box(pickerBox, back);
            Frame(pickerBox, Mathf.Max(1, k), new Color(1, 1, 1, 0.25f));
            for (int i = 0; i < optionNames.Count; i++)
            {
                // Option i goes in column i / perColumn and row i % perColumn.
                var at = new Rect(x + i / perColumn * wide, y + 0.5f * pad + i % perColumn * line, wide, line);
                if (i == chosen)
                    Box(new Rect(at.x + 2, at.y + 1, at.width - 4, at.height - 2), mark);
                Say(at.x + pad, at.y + 0.5f * (line - size * 1.2f), optionNames[i], size, i == chosen ? markText : White);
                // rows keeps every option's rectangle in option order for OnGUI.
                rows.Add(at);
            }
        }

        void OnGUI()
        {
            // A depth of 20 draws this GUI under any with a lower depth value.
            GUI.depth = 20;
            var e = Event.current;
            // While testing, draws the body full-screen, using the focal and hand settings as lens
            // and focus.
            if (testing && e.type == EventType.Repaint)
                Draw(0, Screen.height, focal != null ? focal.Value : 50, hand != null ? hand.Value : 10, true, "");

            // Only a left mouse-down is handled.
            if (e.type != EventType.MouseDown || e.button != 0) return;
            // A stale screen closes any list and lets the click through.
            if (Time.frameCount - drawnAt > 3) { open = What.None; return; }

            var at = e.mousePosition;
            if (open != What.None)
            {
                // With a list open, a click on a row applies that row and is consumed.
                var was = open;
                for (int i = 0; i < rows.Count; i++)
                    if (rows[i].Contains(at)) { Pick(was, i); open = What.None; e.Use(); return; }

                // a click off the list closes it, and opens another value's list if it landed on one
                open = What.None;
                // The hot for the open value and None hots are skipped, so clicking the same
                // reading only closes its list; peaking toggles without opening a list.
                foreach (var h in hots)
                {
                    if (h.What == was || h.What == What.None || !h.Where.Contains(at)) continue;
                    if (h.What == What.Peaking) { if (peaking != null) peaking.Value = !peaking.Value; }
                    else { open = h.What; openFrom = h.Where; }
                    break;
                }
                // The click is consumed whether or not it hit anything.
                e.Use();
                return;
            }

            // With no list open, the first hot under the click opens its list or toggles peaking.
            foreach (var h in hots)
            {
                if (h.What == What.None || !h.Where.Contains(at)) continue;
                if (h.What == What.Peaking) { if (peaking != null) peaking.Value = !peaking.Value; }
                else { open = h.What; openFrom = h.Where; }
                e.Use();
                return;
            }
        }

        /// <summary>
        /// One entry of All.
        /// </summary>
        sealed class Body
        {
            public string Name, Codec;
            public Maker Maker;
            /// <summary>
            /// Given to the recorded-curve setting by Picked, and used to name its LUT.
            /// </summary>
            public int Curve;
            /// <summary>
            /// Base is the default ISO/EI; Second is a second base, 0 when the body has none.
            /// </summary>
            public float Base, Second;
            /// <summary>
            /// Speeds is the ISO/EI list; Nd is the list of ND stops, or null when there is none.
            /// </summary>
            public float[] Speeds, Nd;
            /// <summary>
            /// Fastest is the highest rate RateHas lets through. DataRate is in MB/s and gives the
            /// media time unless the format has its own.
            /// </summary>
            public float Fastest, DataRate;
            public Format[] Formats;
        }

        // what one frame's screen shows, read once from the settings and the game
        sealed class Shown
        {
            public readonly Body Body;
            public readonly Maker Maker;
            public readonly float Top, Bottom, Wide, K, Lens, Focus, Rate, Angle, Speed, Nd, Iris, Kelvin, Tint;
            public readonly bool Sharp, Rec, Laid, Thirds, Manual;
            public readonly string Doing, Clock, Format;
            public readonly double Seconds;

            public Shown(Body b, float top, float bottom, float lens, float focus, bool sharp, string doing)
            {
                Body = b;
                Maker = b.Maker;
                Top = top;
                Bottom = bottom;
                Wide = Screen.width;
                // Scale for sizes laid out for 720 lines: 1080 lines gives 1.5.
                K = Screen.height / 720f;
                Lens = lens;
                Focus = focus;
                Sharp = sharp;
                Doing = doing ?? "";
                // Defaults to index 1 (24) and is clamped into Rates.
                Rate = Rates[Mathf.Clamp(rate != null ? rate.Value : 1, 0, Rates.Length - 1)];
                float time = shutter != null ? shutter.Value : 48;
                // The shutter is stored as 1/x, and the floor of 1 avoids a zero divide: 24 fps at
                // 48 gives 180°.
                Angle = 360 * Rate / Mathf.Max(time, 1);
                Speed = speed != null ? speed.Value : b.Base;
                Nd = filter != null ? filter.Value : 0;
                Iris = stop != null ? stop.Value : 2.8f;
                Kelvin = balance != null ? balance.Value : 5600;
                Tint = tint != null ? tint.Value : 0;
                // Counts as recording whenever the game isn't paused.
                Rec = !FlightDriver.Pause;
                // A LUT is laid on when one is chosen and its strength is above 0.001.
                Laid = Luts.lutChoice != null && Luts.lutChoice.Value > 0 && Luts.strength != null && Luts.strength.Value > 0.001f;
                Thirds = finder != null && finder.Value == 2;
                // Manual focus when the focus setting's value is 2.
                Manual = focusMode != null && focusMode.Value == 2;
                Format = FormatOf(b).Name;

                // the timecode runs on the mission clock, in this frame rate's frames
                var v = FlightGlobals.ActiveVessel;
                double t = v != null ? Math.Max(0, v.missionTime) : 0;
                Seconds = t;
                int whole = (int)t;
                // Frames per second for the timecode, rounded, so 23.976 counts 24 frames.
                int fps = Mathf.RoundToInt(Rate) <= 0 ? 24 : Mathf.RoundToInt(Rate);
                // Hours wrap at 24. At t = 3725.5 and 24 fps this gives 01:02:05 and frame 12; the
                // frame is capped at fps − 1.
                Clock = (whole / 3600 % 24).ToString("00") + ":" + (whole / 60 % 60).ToString("00") + ":" + (whole % 60).ToString("00")
                    + ":" + Mathf.Min((int)((t - whole) * fps), fps - 1).ToString("00");
            }

            // minutes of recording the drive's free room holds at this format's data rate
            public float MediaMinutes => free < 0 ? -1 : (float)(free / (WritesAt * 1048576.0 * Rate / 24) / 60);

            /// <summary>
            /// The chosen format's codec, or the body's when the format has none.
            /// </summary>
            public string Writes => FormatOf(Body).Codec ?? Body.Codec;

            /// <summary>
            /// The chosen format's MB/s, or the body's when the format's is 0. MediaMinutes scales
            /// this by rate/24, so 100 MB/s at 48 fps counts as 200.
            /// </summary>
            public float WritesAt
            {
                get
                {
                    var f = FormatOf(Body);
                    return f.DataRate > 0 ? f.DataRate : Body.DataRate;
                }
            }
        }

        /// <summary>
        /// A clickable rectangle and the value it opens.
        /// </summary>
        struct Hot
        {
            public Rect Where;
            public What What;
        }

        /// <summary>
        /// Chooses the screen layout, label wording and list colours; each body has one.
        /// </summary>
        enum Maker { Arri, Venice, SonyFx, Red, Blackmagic, Canon, Panasonic, Fujifilm, Nikon, Lumix }

        /// <summary>
        /// The values a reading can open or toggle. None marks readings that aren't clickable, and
        /// Peaking toggles instead of opening a list.
        /// </summary>
        enum What { None, Rate, Shutter, Speed, Nd, Iris, Balance, Tint, Format, Tool, Look, Peaking }
    }
}
