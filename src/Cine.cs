/*
 * Runs the game's flight camera as a cinema camera. Setup registers the static settings with
 * Keystone once. Each frame LateUpdate starts or stops the camera from the on toggle, picks a move
 * and places the camera for it, and sets the angle of view from focal length and sensor height. It
 * then eases the focus distance in dioptres and passes a Keystone.Look to the best lens effect
 * available. A move starts in Hold and ends in Release; for a dissolve or a fade through black,
 * Shoot copies the last frame before the switch, one frame early. OnGUI draws the bars, the cut
 * and the viewfinder from what LateUpdate leaves in focusAt, focusWanted, frames, lensNow and
 * metered, and Update reads the keys only while the modifier key is held.
 */
using System;
using UnityEngine;
using KSP.UI;

namespace CineCamera
{
    /// <summary>
    /// The flight camera, worked like a real one. A lens (its focal length), a sensor
    /// behind it (so the same lens sees wider on a bigger one), an aperture (a depth of
    /// field: the background blurring away on a wide-open lens, as a camera's does), a
    /// shutter and a film speed (a trail on what moves, and grain), and a move to make of
    /// the camera: left where it is, flying the path given it, going round the ship,
    /// drifting, standing off on the ground with a long lens to follow a launch, chasing,
    /// framing the ship with its target, or fixed to the hull.
    /// The blur, the smear and the grain are handed to the best lens effect at hand
    /// (TUFX's, where it is installed); the angle of view, the bars, the cuts and the
    /// viewfinder are drawn here.
    /// </summary>
    [KSPAddon(KSPAddon.Startup.Flight, false)]
    public sealed class Cine : MonoBehaviour
    {
        /// <summary>
        /// Passed to Keystone.Kit.Register together with the page's name.
        /// </summary>
        public const string Version = "0.8.0";

        // Modes read as integers in a few places: off is 0, the rest as written.
        private const int Still = 0, Stay = 1, Circle = 2, Drift = 3, Fly = 4, Track = 5,
            Chase = 6, Pair = 7, Mount = 8;
        // The most points a path holds.
        private const int MostPoints = CinePath.Most;
        /// <summary>
        /// Sensors, SensorHigh, Bars and BarShape are parallel arrays, read by the sensor and bars
        /// choices' indices, so each pair must keep the same length and order.
        /// </summary>
        private static readonly string[] Sensors = { "full frame", "super 35", "IMAX 70 mm" };
        /// <summary>
        /// Sensor heights in millimetres, the size Angle and Focal work from, unless Bodies.High
        /// gives one above nought.
        /// </summary>
        private static readonly float[] SensorHigh = { 24f, 18.66f, 52.63f };
        private static readonly string[] Bars = { "none", "1.85 : 1", "2.39 : 1" };
        /// <summary>
        /// Picture width over height; the 0 for "none" is never divided by, because Uncovered and
        /// OnGUI return or skip while bars.Value is 0.
        /// </summary>
        private static readonly float[] BarShape = { 0f, 1.85f, 2.39f };
        // Where to put the camera when it leaves the ship, said in the page's words.
        private static readonly string[] Moves =
            { "none", "stay here and follow", "circle the ship", "drift and follow",
              "fly the path", "track from afar", "chase", "the ship and its target",
              "on the ship" };
        /// <summary>
        /// Static, so once a call has thrown and cleared one of these, it stays cleared for every
        /// later flight scene of the session. keepable guards KeepStill and PlaceMounted; darkable
        /// guards Darker.
        /// </summary>
        private static bool keepable = true, darkable = true;   // tried once; if it throws, it does not again

        // The settings, registered with Keystone.
        private static Keystone.Mod mod;
        /// <summary>
        /// The settings are static and live as long as the page they were made on; each flight
        /// scene's instance reads the same objects.
        /// </summary>
        private static Keystone.Toggle on;
        private static Keystone.Slider focal, stop, hand, pull, shutter, speed, character,
            filter, round, span, cutTime, trackFar, shaky, rack, flares;
        private static Keystone.Choice sensor, focus, bokeh, bars, finder, exposure, move, meter, cut;
        private static Keystone.Toggle keep;
        /// <summary>
        /// These finer settings are read through Of, with the value each would have by default, so
        /// a null one does no harm.
        /// </summary>
        private static Keystone.Slider grainBy, cornersBy, fringeBy, bendBy, roarBy,
            chaseTakes, pairTakes;
        // Where it all is said, and turned into something.
        public static void Setup()
        {
            // Setup runs on every Awake, and returns at once while Keystone still finds this same
            // page under the name. Settings are then made only once, and the values set on them
            // carry from one flight scene to the next.
            if (mod != null && Keystone.Kit.Find("Cinema Camera") == mod) return;
            // Every call below adds its setting to this page in turn. Heading starts a group, and
            // Fine(true) and Fine(false) bracket the finer settings.
            mod = Keystone.Kit.Register("Cinema Camera", Version,
                "The flight camera worked like a real one: lens, sensor, aperture, focus, shutter and film speed, each doing to the picture what it does on a camera.");
            // A Keystone that cannot list the keys leaves them unlisted.
            try { Keys(mod); } catch (Exception) { }
            // Off by default. LateUpdate calls Begin once this is on and the flight camera exists,
            // and Stop once it is off.
            on = mod.Toggle("on", "Cinema camera", false,
                "On: the flight camera takes its angle of view from the lens below, and the picture gets depth of field, motion blur and grain from the settings. Off: the game's camera as it was.");
            mod.Heading("Lens");
            // Runs from 12 to 300 mm. While no move holds the camera, LateUpdate writes the game's
            // own zoom back into this slider through Focal, and Release hands the lens a path
            // ended on back to it.
            focal = mod.Slider("focal", "Focal length", 50f, 12f, 300f, " mm",
                0, "A short lens sees wide and keeps nearly everything sharp; a long one sees narrow and throws the background out of focus. The game's own zoom keys turn this ring too.");
            // Its index chooses the height in SensorHigh and the name in Sensors. High prefers
            // Bodies.High when that is above nought.
            sensor = mod.Choice("sensor", "Sensor", 0, Sensors,
                "The size of the film or sensor behind the lens. The same lens sees wider on a bigger one, and blurs the background more.");
            // Ranges from f/1 to f/22. LateUpdate squares it for the exposure, turns it into
            // wideOpen for the corners, and uses it in the hyperfocal distance.
            stop = mod.Slider("stop", "Aperture  f /", 2.8f, 1f, 22f, "", 1,
                "The f-number. Small numbers are a wide-open lens: a thin slice in focus and a soft background. Large numbers keep more sharp.");

            mod.Heading("Focus");
            // Index 0 is the ship, 1 the middle of the picture, and 2 by hand. F cycles through
            // them modulo 3, and PageUp or PageDown forces 2.
            focus = mod.Choice("focus", "Focus on", 0, new[] { "the ship", "the middle", "by hand" },
                "The ship being flown, whatever is in the middle of the picture, or a distance you set.");
            // Its range of 0.5 to 300 m is the one Update clamps to when the focus is pulled by
            // key.
            hand = mod.Slider("hand", "Distance", 10f, 0.5f, 300f, " m", 1,
                "Where the focus is when it is set by hand.");
            // A rate per second. Each frame the focus moves the fraction 1 − e^(−pull × Step) of
            // the way in dioptres towards the wanted distance.
            pull = mod.Slider("pull", "Focus speed", 4f, 0.5f, 20f, "", 1,
                "How quickly the focus follows when what it is on moves nearer or further.");
            // At 0.05 s or less the rack is skipped and the focus simply follows at the focus
            // speed.
            rack = mod.Slider("rack", "A pull of focus takes", 1.2f, 0f, 4f, " s", 1,
                "When what the focus is on is changed (F with the modifier key, or here), the focus is pulled from the one to the other over so long, as a focus puller turns the ring: slowly at first, quickly through the middle, settling at the end. 0: at the focus speed above.");
            // Passed on unchanged as Look.blur, an index from 0 to 2.
            bokeh = mod.Choice("bokeh", "Blur quality", 1, new[] { "small", "medium", "large" },
                "How large the out-of-focus blur may get. Larger costs more of the graphics card's time.");

            mod.Heading("Shutter and film");
            // The denominator of the shutter time. The shutter angle is 360 × frames / shutter: at
            // 60 frames a second, 1/120 gives 180°.
            shutter = mod.Slider("shutter", "Shutter  1 /", 120f, 24f, 2000f, " s", 0,
                "How long the shutter is open. Long times (small numbers) smear what moves; short ones freeze it. It cannot be open for longer than a frame of the game lasts.");
            // The ISO, fed to Grain for the grain and its darkening and to the exposure reckoning;
            // its key on the page is "iso".
            speed = mod.Slider("iso", "Film speed  ISO", 100f, 100f, 6400f, "", 0,
                "A faster film speed takes less light and is grainier. A camera is cleanest at its own base ISO, which picking the camera sets (800 where none is picked).");
            // Marks the settings made from here to Fine(false) as advanced.
            Fine(true);
            grainBy = mod.Slider("grain", "Grain at each film speed", 1f, 0f, 3f, "x", 2,
                "How grainy each film speed is. At 1, as a real cinema camera: at its own base ISO the grain is a pixel fine and hardly seen, and each stop faster it is about half as much again. 2 is twice the grain, 0 none at all.");
            Fine(false);
            // Index 1 makes LateUpdate work out stops and ask Keystone.Film for that exposure each
            // frame. Index 0 leaves stops at NaN and asks nothing.
            exposure = mod.Choice("exposure", "Exposure", 0, new[] { "left alone", "by the camera" },
                "By the camera: how bright the picture comes out goes by the aperture, the shutter and the film speed, as it does in a real one. Full sun wants f/16 at 1/100 s on ISO 100 film (or anything that lets in as much); open the lens or slow the shutter in the dark. It needs the TUFX mod to do it. Left alone: the picture is as bright as the game, or another mod's eye, makes it.");
            // Subtracted in stops from the exposure, before its clamp to ±10.
            filter = mod.Slider("filter", "Grey filter", 0f, 0f, 12f, " stops", 1,
                "A grey filter in front of the lens, to hold the light back by so many stops: for a wide-open lens or a slow shutter in daylight.");
            // Scales all three looks of the lens (corners, fringe and bend) and is also passed to
            // Flares.Use.
            character = mod.Slider("character", "Lens character", 0.3f, 0f, 1f, "", 2,
                "How much the lens shows of itself: darker corners (most with the aperture wide open), a little colour fringing, and the bend of a wide lens. None at 0.");
            Fine(true);
            cornersBy = mod.Slider("corners", "Darker corners", 1f, 0f, 3f, "x", 2,
                "How much darker the lens's character makes the picture's corners, the most with the aperture wide open. 0: none.");
            fringeBy = mod.Slider("fringe", "Colour fringing", 1f, 0f, 3f, "x", 2,
                "How much the lens's character fringes edges towards the picture's sides in red and blue. 0: none.");
            bendBy = mod.Slider("bend", "A wide lens's bend", 1f, 0f, 3f, "x", 2,
                "How much the lens's character bows straight lines on a wide lens (shorter than 35 mm). 0: none.");
            Fine(false);
            // Passed to Flares.Use with the aperture and the lens character, but only while the
            // camera is outside the ship.
            flares = mod.Slider("flares", "Lamps' flare", 0.5f, 0f, 1f, "", 2,
                "How much a lamp shining into the lens flares, as real lenses do: a soft glare, rays from the aperture's blades (longer the more it is stopped down, barely any wide open), and faint ghosts of the aperture across the picture (by the lens's character). Only while the lamp is in sight. The sun's flare is the game's own (or Scatterer's). None at 0.");
            // Its index chooses BarShape. OnGUI and Uncovered apply it only while the game's
            // interface is hidden.
            bars = mod.Choice("bars", "Bars", 0, Bars,
                "Black bars for a cinema-shaped picture. They are drawn only while the game's interface is hidden (F2), or the viewfinder is up.");

            mod.Heading("Moves");
            // The index is the move number itself: 0 Still, 1 Stay, up to 8 Mount, in the order of
            // the constants. Circle is never held. It turns the game's own camera while no other
            // move is held.
            move = mod.Choice("move", "Camera move", 0, Moves,
                "Stay here and follow: the camera is left where it is, fixed to the ground (or to the spot over it), and turns to follow the ship as it flies off, as a camera on a tripod by the launch pad does. Circle the ship: the camera goes slowly round it. Drift and follow: for space. The camera is left where it is, going on at the speed the ship had, as a camera on a second spacecraft would: a burn takes the ship away from it, and it turns to follow. Fly the path: the camera flies through the points of the path set below. The ship and its target: the camera keeps behind the ship and to the side, looking past it at what it is making for, both in the picture (the target set in the game, a craft or a docking port or a world; else the nearest craft, else the launch pad). On the ship: the camera is fixed to the part nearest it, where it is and looking the way it looks, as a camera bolted to the hull is (put the game's camera there first). With the game's modifier key, T leaves the camera where it is (fixed to the ground near a world, drifting in space) and takes it back, and G flies the path.");
            // In kilometres; Hold clamps it again to the same 0.5 to 15 and turns it into metres.
            trackFar = mod.Slider("trackfar", "Tracker's distance", 4f, 0.5f, 15f, " km", 1,
                "Track from afar: the camera is put down on the ground so far from the ship, to the side of its way with the sun behind the camera, as the long-lens trackers that film launches stand kilometres from the pad, and follows it out with its lens drawn out to keep its size.");
            Fine(true);
            // ChaseShip turns this into quick = 2 / seconds. The default of 2 s gives a spring of
            // 10 and a damping of 6.3.
            chaseTakes = mod.Slider("chaselag", "The chase plane catches up in", 2f, 0.5f, 8f, " s", 1,
                "The chase: how long the camera takes to come back to its place behind the ship when the ship speeds up, slows or turns. Shorter is a tighter chase.");
            // PairShip turns this into quick = 3 / seconds. The default of 3 s gives a spring of 4
            // and a damping of 4.
            pairTakes = mod.Slider("pairlag", "Following the ship and its target", 3f, 0.5f, 10f, " s", 1,
                "The ship and its target: how long the camera takes to come round to its place as the two of them move.");
            Fine(false);
            // The hands term in Shake. At 0, only the engines' roar can move the camera.
            shaky = mod.Slider("shaky", "Hand-held", 0f, 0f, 1f, "", 2,
                "While a move holds the camera (staying, tracking, the chase, a path): 0 as on a tripod, 1 as held in the hands, the picture wandering a little and swaying with the breath, the more through a long lens. A camera near a launch shakes with its roar whatever this is, once the sound gets to it.");
            Fine(true);
            roarBy = mod.Slider("roar", "Shaken by the engines' roar", 1f, 0f, 3f, "x", 2,
                "How much the camera shakes with the roar of running engines near it, on a tripod as in the hands. 0: not at all.");
            Fine(false);
            // When on, Place draws the lens out for Stay and Drift. Track draws it out whether
            // this is on or not.
            keep = mod.Toggle("keep", "Zoom to keep the ship's size", true,
                "While the camera stays behind, the lens is drawn out as the ship gets further off, so that it stays the size it was in the picture: as far as a 2400 mm lens, which is what the cameras that follow real launches have.");
            // Degrees a second, added to the game camera's heading each frame while Circle is
            // chosen and no move is held.
            round = mod.Slider("round", "Circling", 6f, -30f, 30f, " ° a second", 1,
                "How fast the camera goes round the ship. Less than nought: the other way.");
            // FlyPath divides the time flown by this to find how far along the path the camera is.
            span = mod.Slider("span", "Path takes", 10f, 2f, 120f, " s", 0,
                "How long the camera takes to fly the path, from its first point to its last.");
            // Index 0 changes moves at once. Index 1 dissolves and index 2 goes through black;
            // both need Shoot's copy of the last frame.
            cut = mod.Choice("cut", "Between moves", 1,
                new[] { "a cut", "a dissolve", "through black" },
                "How one move gives way to the next, and to the game's own camera: straight from one picture to the next, as a cut; the last picture of the one fading out over the next, as a dissolve; or down to black and up again.");
            // Fade divides the fade's age by this, with at least 0.05 s.
            cutTime = mod.Slider("cuttime", "Its length", 0.8f, 0.2f, 3f, " s", 1,
                "How long a dissolve, or the way through black, takes.");

            mod.Heading("Viewfinder");
            // Any value above 0 puts the viewfinder up while running. Value 2 also draws the
            // thirds in Finder.
            finder = mod.Choice("finder", "Viewfinder", 0,
                new[] { "off", "on", "with thirds" },
                "The game's own interface is put away and a camera's is drawn in its place: frame marks, the focus bracket, the lens, aperture, shutter and film speed, a light meter, a timecode and the ship's battery. This window still opens with the modifier key and K; F2 brings the game's interface back.");
            // Index 0 turns metering off, 1 is centre-weighted, and 2 sets gauge.Spot.
            meter = mod.Choice("meter", "Meter", 1, new[] { "off", "centre-weighted", "spot" },
                "The viewfinder's light meter: how far over (+) or under (-) a middle grey the picture comes out, in stops, as a camera's shows it. Centre-weighted: the whole picture, its middle counting most. Spot: only what is inside the focus bracket.");
        }

        // A setting an older Keystone did not make reads as the value it would have had.
        private static float Of(Keystone.Slider slider, float otherwise)
            => slider != null ? (float)slider : otherwise;

        /// <summary>
        /// How grainy a film speed is: as the square root of how far it is above the
        /// camera's base ISO, capped once a second base ISO takes over. Returns the
        /// grain's size and, through <paramref name="dark"/>, how much darker the
        /// picture comes out for being grainier.
        /// </summary>
        private static float Grain(float iso, out float dark)
        {
            // Kept at 1 or more so the ratio below stays positive.
            iso = Mathf.Max(iso, 1f);
            // Both come from the chosen camera body. A second base ISO of nought or less means
            // there is none.
            float baseIso = Bodies.BaseIso(), secondIso = Bodies.SecondIso();
            float times = iso / baseIso;
            // From half the second base ISO upwards, the ratio is measured against the second base
            // instead, whenever that gives less. With a base of 800 and a second of 3200, ISO 3200
            // gives min(4, 1.5) = 1.5 rather than 4.
            if (secondIso > 0f && iso >= 0.5f * secondIso)
                times = Mathf.Min(times, 1.5f * iso / secondIso);
            // The square root of that ratio. At ISO 3200 on an 800 base with no second base, 4
            // gives 2, so the grain is 0.1 and the darkening 0.6. At the base ISO they are 0.05
            // and 0.3.
            float grain = Mathf.Sqrt(times);
            dark = 0.3f * grain;
            return 0.05f * grain;
        }

        // Marks the settings that follow as advanced or simple. The calls sit in methods
        // of their own, so a Keystone without them throws here, inside the catch, and the
        // settings are left as they are.
        private static void Fine(bool fine)
        {
            // Any failure of the call leaves the following settings marked as they were.
            try { if (fine) Advanced(mod); else Simple(mod); } catch (Exception) { }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Advanced(Keystone.Mod page) => page.Advanced();
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Simple(Keystone.Mod page) => page.Simple();
        /// <summary>
        /// The points of the path for the craft in pathFor. LoadPath reads it from the page's kept
        /// values, and each change is written back through SavePath.
        /// </summary>
        private readonly CinePath path = new CinePath();
        /// <summary>
        /// The lens while the path is flown, written each frame by FlyPath; Release gives it to the
        /// focal slider.
        /// </summary>
        private float pathLens = 50f;
        /// <summary>
        /// said is the viewfinder's brief notice, shown until saidUntil. told is the last message
        /// the page shows under the path's buttons.
        /// </summary>
        private string said = "", told = "";
        /// <summary>
        /// Read every Update. LateUpdate feeds it with Use while the meter shows, and turns it off
        /// otherwise.
        /// </summary>
        private readonly Meter gauge = new Meter();
        /// <summary>
        /// The meter's smoothed reading in stops; NaN until there is one, and again whenever
        /// metering stops.
        /// </summary>
        private float metered = float.NaN;
        /// <summary>
        /// The battery's fill from 0 to 1, or −1 when the ship has no capacity or there is no ship.
        /// </summary>
        private float charge = -1f;
        /// <summary>
        /// The page's text, rebuilt every LateUpdate while running and shown by Panel.
        /// </summary>
        private string readout = "";
        /// <summary>
        /// Finds the focus distance in the cockpit; Forget is called each time the camera goes into
        /// or out of the cockpit.
        /// </summary>
        private readonly CockpitFocus within = new CockpitFocus();

        /// <summary>
        /// The lens effect in use. It is turned off whenever Keystone.Lens.Best changes and when
        /// the camera stops.
        /// </summary>
        private Keystone.ILens lens;
        /// <summary>
        /// running is true from Begin to Stop. hidden follows the game's hide and show events.
        /// viewing is true while the viewfinder has the interface put away. ours is true only while
        /// this class fires those events itself.
        /// </summary>
        private bool running, hidden, viewing, ours;
        /// <summary>
        /// The earliest real time at which LateUpdate may put the interface away again.
        /// </summary>
        private float hideAgainAt;
        /// <summary>
        /// Whether the camera was in the cockpit on the last LateUpdate; a change resets angleSet
        /// and the cockpit focus.
        /// </summary>
        private bool inside;
        /// <summary>
        /// The angle of view and least angle from before Begin, put back by Stop.
        /// </summary>
        private float angleBefore;
        private float leastBefore;

        // The move holding the camera: Still when none does.
        private int holding;
        /// <summary>
        /// The angle of view given the game last frame; −1 means none yet, so the check that
        /// follows the game's zoom waits a frame.
        /// </summary>
        private float angleSet = -1f;
        /// <summary>
        /// focusAt is the focus being drawn, and focusWanted is where it is heading. OnGUI compares
        /// the two for the green bracket.
        /// </summary>
        private float focusAt = 10f, focusWanted = 10f;
        /// <summary>
        /// The frame rate: exact while the game captures at a fixed rate, otherwise a running
        /// average.
        /// </summary>
        private float frames = 60f;
        /// <summary>
        /// Starting at −1 makes the first LateUpdate begin a rack, from focusAt to the first wanted
        /// distance.
        /// </summary>
        private int focusWas = -1;
        /// <summary>
        /// rackAge starts well past the longest rack of 4 s, so no rack runs until the focus choice
        /// changes.
        /// </summary>
        private float rackFrom = 10f, rackAge = 99f;

        // The camera's exposure, reckoned plain, as stops from full sun's: NaN while the
        // exposure is left alone.
        private float stops = float.NaN;
        // The focal length the frame is drawn with: the settings', scaled while the lens is
        // drawn out to keep the ship's size, or the cockpit camera's own, inside.
        private float lensNow = 50f;
        /// <summary>
        /// Marks is for frame marks and text, Faint for the thirds, Sharp for the bracket once in
        /// focus, and Red and Amber for recording and warnings.
        /// </summary>
        private static readonly Color Marks = new Color(1f, 1f, 1f, 0.8f), Faint = new Color(1f, 1f, 1f, 0.22f),
            Sharp = new Color(0.45f, 1f, 0.5f, 0.95f), Red = new Color(1f, 0.16f, 0.12f, 1f),
            Amber = new Color(1f, 0.75f, 0.3f, 1f);
        private Vector3 gameAt;                          // the game's camera placement, put back when the move is dropped
        private bool gameKept;                            //  true when it was moved, with gameAt to put it back
        private Quaternion gameLooks = Quaternion.identity;   // and which way it was looking, put back with it
        /// <summary>
        /// The camera's up at the moment a drift began, used as the up for Drift's aim in Place.
        /// </summary>
        private Vector3 driftUp = Vector3.up;
        private float stayFar = 20f;                     // the distance being followed for, to keep the ship that size by

        /// <summary>
        /// The world the move belongs to. Place ends a Stay, Track or Drift when the flown ship's
        /// world is not this one.
        /// </summary>
        private CelestialBody stayOn;
        /// <summary>
        /// Latitude, longitude and altitude of the spot on stayOn that Stay and Track keep the
        /// camera at, so it turns with the world.
        /// </summary>
        private double stayLat, stayLon, stayHigh;
        /// <summary>
        /// The camera's own orbit in a drift; Release clears it.
        /// </summary>
        private Orbit drift;
        private float far;                               // how far off the ship is
        private float drawn = 1f;                        // the lens, drawn out to keep the ship that size

        /// <summary>
        /// The game time at which each running engine was first seen burning. An engine is removed
        /// as soon as it is seen below 1 of thrust, so a relit engine starts its sound over.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ModuleEngines, float> litAt
            = new System.Collections.Generic.Dictionary<ModuleEngines, float>();
        private float roarLooked = -10f;   // not since the burning was reckoned
        /// <summary>
        /// The camera's smoothed rotation in the moves that aim it; each frame it is turned part of
        /// the way to the new aim.
        /// </summary>
        private Quaternion stayLook;
        /// <summary>
        /// chaseAt holds the station as forward, up and side lengths in ChaseFrame's axes. chasePos
        /// and chaseVel are the spring's offset from the ship's centre of mass and its rate, and
        /// chaseLastVel is last frame's surface velocity, kept to find the ship's acceleration.
        /// </summary>
        private Vector3 chaseAt, chasePos, chaseVel, chaseLastVel;
        private Part mountOn;              // the part the camera is fixed to
        private Vector3 mountAt;           // where on it, in its own space
        private Quaternion mountTurn = Quaternion.identity;   // and how its picture turns there
        private bool mountAway;            // said once, when the craft it is on is not the one flown
        private int mountDrawn = -1;       // the frame the camera was last put on the part before drawing
        private Vector3 mountShakeAt;      // the shake put over the hull, kept for the drawing
        private Quaternion mountShakeTurn = Quaternion.identity;
        /// <summary>
        /// pairPos and pairVel make up the spring that keeps the camera offset from the ship's
        /// centre of mass. pairLift is the last lift direction, kept so the framing turns smoothly
        /// when up is no use.
        /// </summary>
        private Vector3 pairPos, pairVel, pairLift;
        /// <summary>
        /// The name of what the ship is framed with, written by PairTarget each frame.
        /// </summary>
        private string pairWhat = "";
        /// <summary>
        /// How loud the engines near the camera are, from 0 to 1, worked out at most ten times a
        /// second in Shake.
        /// </summary>
        private float roar;

        private string pathFor;                          // the craft the path shown is for
        private string pathShipName;                     // and by name, for a ship in its place again
        /// <summary>
        /// The ship object the path was loaded for. pathShipName is checked beside it so that a
        /// rename also loads the path again.
        /// </summary>
        private Vessel pathShip;
        /// <summary>
        /// Seconds flown along the path, stopped at one past its span.
        /// </summary>
        private float pathTime;
        private float saidUntil;                         // a change to the move said for a moment
        /// <summary>
        /// Whether the control lock named Locked is set now, so Lock only calls the lock manager on
        /// a change.
        /// </summary>
        private bool locked;
        /// <summary>
        /// The real time after which Finder reads the battery again.
        /// </summary>
        private float chargeAt;

        // The last frame of the move being left, copied for a dissolve or a way through black.
        private RenderTexture shot;
        /// <summary>
        /// Blits the camera's target into shot after everything the camera draws. It is made once
        /// and rebuilt when shot is replaced.
        /// </summary>
        private UnityEngine.Rendering.CommandBuffer shooting;
        private Camera shotBy;                           // the one the copy is being added to, to be taken off again
        /// <summary>
        /// Set by LateUpdate on the frame it asks for a copy; the move is then changed on a later
        /// frame.
        /// </summary>
        private int shotFrame = -1;                      // the frame it was taken on; -1: none
        private float fadeAge = -1f;                     // how far a cut has got, in real seconds: drawn by OnGUI
        /// <summary>
        /// A single white pixel, tinted by GUI.color in Fill; made on the first OnGUI.
        /// </summary>
        private static Texture2D black;
        private static GUIStyle words;
        /// <summary>
        /// The round recording light and the meter's three arrows, made the first time they are
        /// drawn.
        /// </summary>
        private static Texture2D dot;
        private static Texture2D[] arrows;

        // The lock held on the game's own keys that the camera's share, while the
        // modifier key is down.
        private const string Locked = "CinemaCameraKeys";

        private void Awake()
        {
            // Setup has to run first, because mod and every setting are read below.
            Setup();
            // A move left set from an earlier flight scene would otherwise be held as soon as the
            // camera begins.
            if (move != null) move.Value = Still;
            // The page draws Panel under the settings. OnDestroy takes it off again only if it is
            // still this instance's.
            mod.Panel = Panel;
            GameEvents.onHideUI.Add(Hidden);
            GameEvents.onShowUI.Add(Shown);
            // Fires for every camera about to be drawn. BeforeDrawing sorts out the flight cameras
            // by itself.
            Camera.onPreCull += BeforeDrawing;
        }

        private void OnDestroy()
        {
            // Undoes Awake's hooks first, so nothing calls back into an instance being torn down.
            Camera.onPreCull -= BeforeDrawing;
            GameEvents.onHideUI.Remove(Hidden);
            GameEvents.onShowUI.Remove(Shown);
            // Stop gives the camera back, restores the angle of view and least angle, and turns
            // the lens, flares and meter off.
            Stop();
            Lock(false);
            gauge.Off();
            // The command buffer has to come off its camera before it is released.
            Unshoot();
            if (shooting != null)
            {
                shooting.Release();
                shooting = null;
            }
            if (shot != null)
            {
                shot.Release();
                Destroy(shot);
                shot = null;
            }
            // Delegates compare by target and method, so a newer instance's Panel is left in
            // place.
            if (mod != null && mod.Panel == Panel) mod.Panel = null;
        }

        private void Hidden() => hidden = true;

        private void Shown()
        {
            // A show fired by View, or by LateUpdate's re-hide, sets ours, so only the player's
            // own F2 turns the viewfinder setting off. Setting it to 0 also stops LateUpdate's
            // View call from hiding the interface again.
            hidden = false;
            // F2 brings the interface back: the viewfinder goes.
            if (viewing && !ours)
            {
                viewing = false;
                finder.Value = 0;
            }
        }

        // The viewfinder puts the game's interface away while it is up.
        private void View(bool up)
        {
            // Fires only on a change, so the hide and show events are not sent every frame.
            if (up == viewing) return;
            viewing = up;
            // Shown reads ours while the show event runs, to tell this class's own show from the
            // player's.
            ours = true;
            try
            {
                if (up) GameEvents.onHideUI.Fire();
                else GameEvents.onShowUI.Fire();
            }
            finally { ours = false; }
        }

        // The sensor's height in millimetres: the camera body's, else the setting's.
        private float High => Bodies.High() > 0f ? Bodies.High() : SensorHigh[sensor.Value];

        /// <summary>
        /// The frame's length in real seconds, for springs and smoothing. It is exactly
        /// 1/captureFramerate while the game captures at a fixed rate; otherwise the unscaled
        /// delta, capped at 0.1 s so a hitch does not throw the springs.
        /// </summary>
        private static float Step => Time.captureFramerate > 0
            ? 1f / Time.captureFramerate : Mathf.Min(Time.unscaledDeltaTime, 0.1f);

        // The angle of view from top to bottom, in degrees, and back.
        private static float Angle(float lens, float high)
            => 2f * Mathf.Atan(0.5f * high / Mathf.Max(lens, 0.1f)) * Mathf.Rad2Deg;

        /// <summary>
        /// Angle is 2·atan(½·high/lens): 50 mm on a 24 mm high sensor gives about 27.0°. Focal is
        /// its inverse, with the angle clamped to 1–170° first so the tangent stays finite and
        /// above nought.
        /// </summary>
        private static float Focal(float angle, float high)
            => 0.5f * high / Mathf.Tan(0.5f * Mathf.Clamp(angle, 1f, 170f) * Mathf.Deg2Rad);

        private static bool Inside()
        {
            var manager = CameraManager.Instance;
            // Both the IVA view and the internal view count as the cockpit.
            return manager != null && (manager.currentCameraMode == CameraManager.CameraMode.IVA
                || manager.currentCameraMode == CameraManager.CameraMode.Internal);
        }

        private static Camera Cockpit()
        {
            var inner = InternalCamera.Instance;
            Camera camera = inner != null ? inner.GetComponent<Camera>() : null;
            // Null when there is no internal camera or it is switched off; LateUpdate then keeps
            // the flight camera.
            return camera != null && camera.enabled ? camera : null;
        }

        private static bool InSpace(Vessel ship)
        {
            // A ship on the ground, in the water, awaiting launch, or with no world is never in
            // space.
            if (ship == null || ship.mainBody == null || ship.LandedOrSplashed
                || ship.situation == Vessel.Situations.PRELAUNCH) return false;
            if (ship.situation == Vessel.Situations.ORBITING || ship.situation == Vessel.Situations.ESCAPING)
                return true;
            CelestialBody body = ship.mainBody;
            // Otherwise it counts as in space when above any atmosphere and either over 15 km high
            // or faster than 250 m/s over the surface. On a world without air, 10 km at 300 m/s
            // counts; 10 km at 200 m/s does not.
            return (!body.atmosphere || ship.altitude > body.atmosphereDepth)
                && (ship.altitude > 15000d || ship.srfSpeed > 250d);
        }

        /// <summary>
        /// Lists the keys Update reads, each with its meaning, on the page. Setup calls it inside a
        /// catch.
        /// </summary>
        private static void Keys(Keystone.Mod page)
        {
            page.Uses(KeyCode.C, true, "the camera on and off");
            page.Uses(KeyCode.V, true, "the viewfinder");
            page.Uses(KeyCode.F, true, "what the focus is on");
            page.Uses(KeyCode.T, true, "the camera stays where it is");
            page.Uses(KeyCode.G, true, "the camera flies its path");
            page.Uses(KeyCode.PageUp, true, "the focus further");
            page.Uses(KeyCode.PageDown, true, "the focus nearer");
        }

        private void Update()
        {
            // Called every frame, before the early returns below.
            gauge.Read();

            // The game's own keys that share the camera's are held while the modifier is.
            Lock(running && HighLogic.LoadedSceneIsFlight && Application.isFocused
                && GameSettings.MODIFIER_KEY.GetKey());

            // A GUI text field with keyboard focus, the map, or any scene other than flight leaves
            // every key alone.
            if (!HighLogic.LoadedSceneIsFlight
                || GUIUtility.keyboardControl != 0 || MapView.MapIsEnabled) return;
            // Only with the modifier held: a bare key would fire while typing.
            if (!GameSettings.MODIFIER_KEY.GetKey()) return;
            // C works even while the camera is off, so it can switch the camera on.
            if (Input.GetKeyDown(KeyCode.C)) on.Value = !on.Value;

            // Only while the camera is on: off, the game's keys are its own as before.
            if (!running) return;

            if (Input.GetKeyDown(KeyCode.V)) finder.Value = finder.Value == 0 ? 1 : 0;
            if (Input.GetKeyDown(KeyCode.F)) focus.Value = (focus.Value + 1) % 3;
            // T leaves Stay or Drift for no move. From any other move it picks Drift in space and
            // Stay otherwise, so it also switches from Track or Chase to staying behind.
            if (Input.GetKeyDown(KeyCode.T)) move.Value = move.Value == Stay || move.Value == Drift
                ? Still : (InSpace(FlightGlobals.ActiveVessel) ? Drift : Stay);
            // G switches between flying the path and no move; Hold refuses when the path has no
            // points.
            if (Input.GetKeyDown(KeyCode.G)) move.Value = move.Value == Fly ? Still : Fly;

            // Pulling the focus by hand: taking it off the ship or the middle, at the
            // distance it was at, the first time.
            float turn = (Input.GetKey(KeyCode.PageUp) ? 1f : 0f)
                       - (Input.GetKey(KeyCode.PageDown) ? 1f : 0f);
            // PageUp gives +1 and PageDown gives −1; both together cancel out.
            if (turn != 0f)
            {
                // The first pull switches to focus by hand at the distance the focus is at,
                // clamped to the slider's range, so the picture does not jump.
                if (focus.Value != 2) { hand.Value = Mathf.Clamp(focusAt, 0.5f, 300f); focus.Value = 2; }
                // Scaled by e^(1.1 × seconds): holding PageUp for one second multiplies the
                // distance by about 3.0, and the result is clamped to 0.5–300 m.
                hand.Value = Mathf.Clamp(hand.Value * Mathf.Exp(turn * 1.1f * Time.unscaledDeltaTime),
                    0.5f, 300f);
            }
        }

        private void Lock(bool hold)
        {
            // Only a change reaches the lock manager.
            if (hold == locked) return;
            locked = hold;
            // SAS, the gear group and camera modes are the game's controls bound to the keys used
            // here.
            if (hold) InputLockManager.SetControlLock(
                ControlTypes.SAS | ControlTypes.GROUP_GEARS | ControlTypes.CAMERAMODES, Locked);
            else InputLockManager.RemoveControlLock(Locked);
        }

        private void LateUpdate()
        {
            var cam = FlightCamera.fetch;
            // The camera runs only while it is switched on, there is a flight camera with its main
            // camera, and the map is closed.
            bool want = on.Value && cam != null && cam.mainCamera != null && !MapView.MapIsEnabled;
            if (want && !running) Begin(cam);
            else if (!want && running) Stop();

            // The viewfinder is up only while the camera runs and the setting is not 0; View
            // ignores a call that changes nothing.
            View(running && finder.Value != 0);

            // While the viewfinder is up, the game's interface is put away again, at most
            // once a second, if something has brought it back.
            var ui = UIMasterController.Instance;
            // Only once a second at most, and only while the main canvas is enabled again.
            if (viewing && Time.unscaledTime >= hideAgainAt
                && ui != null && ui.mainCanvas != null && ui.mainCanvas.enabled)
            {
                hideAgainAt = Time.unscaledTime + 1f;
                // Marked as this class's own, although it is a hide, in keeping with View.
                ours = true;
                try { GameEvents.onHideUI.Fire(); }
                finally { ours = false; }
            }

            if (!running)
            {
                // The only readout while not running: a hint while the camera is switched on but
                // the map is open.
                readout = on.Value ? "(not in the map)" : "";
                gauge.Off();
                metered = float.NaN;
                return;
            }

            // ---- The move ----
            // The path is the flown ship's, by its name: another ship drops a path
            // being flown, else its own path is read.
            Vessel flying = FlightGlobals.ActiveVessel;
            // A move into or out of the cockpit changes the camera's angle of view by itself.
            // Resetting angleSet stops the zoom check from taking that change for the player's
            // zoom.
            bool was = inside;
            inside = Inside();
            if (inside != was)
            {
                angleSet = -1f;
                within.Forget();
            }
            // A different ship, or the same one renamed, ends a path being flown. Otherwise that
            // ship's own path is loaded.
            if (flying != null && (flying != pathShip || flying.vesselName != pathShipName))
            {
                if (holding == Fly) move.Value = Still;
                else LoadPath(flying);
            }
            // A move is for outside the ship: asking for one inside drops to none.
            if (inside && move.Value != Still) move.Value = Still;
            // Circle, and anything not listed, is not a held move, and maps to Still. So does any
            // move with no ship or in the cockpit.
            int moveWanted = flying == null || inside ? Still
                : move.Value == Stay || move.Value == Drift || move.Value == Fly
                    || move.Value == Track || move.Value == Chase || move.Value == Pair
                    || move.Value == Mount
                    ? move.Value : Still;

            // A change with a dissolve or through black first copies the last frame of
            // the move being left, and is made the frame after; where no copy can be
            // taken, it is made at once.
            if (moveWanted != holding && cut.Value != 0 && !inside && !was && shotFrame < 0
                && Shoot(cam.mainCamera))
            {
                // The copy is taken only when the change is not a plain cut, the camera was
                // outside both this frame and the last, and no copy is pending. moveWanted is then
                // held back, so this frame still draws the old move for Shoot's command buffer to
                // copy.
                shotFrame = Time.frameCount;
                moveWanted = holding;
            }
            else if (shotFrame == Time.frameCount) moveWanted = holding;   // copied this frame: made next frame
            // Reached on the frame after the copy, or at once for a plain cut.
            if (moveWanted != holding)
            {
                // A fade begins only when a copy was asked for, so Fade has a picture to draw.
                if (shotFrame >= 0) { fadeAge = 0f; Keystone.Kit.Log("Cinema Camera",
                    (cut.Value == 1 ? "a dissolve" : "through black") + " to the next move"); }
                // The copy is taken now, so the command buffer comes off the camera and shot holds
                // the last frame of the old move.
                shotFrame = -1;
                Unshoot();
                // The game's placement is given back only while outside, and Hold then takes the
                // camera from where the game left it.
                if (holding != Still) Release(cam, !inside);
                // A refused move sets the choice back to none, so Hold is not tried again every
                // frame.
                if (moveWanted != Still && !Hold(cam, flying, moveWanted)) move.Value = Still;
            }
            else if (shotFrame >= 0 && shotFrame < Time.frameCount)
            { shotFrame = -1; Unshoot(); }
            // Every held move places the camera each frame, after any change above, so a new move
            // is placed on the same frame it begins.
            if (holding != Still) Place(cam, flying);
            // The fade's age moves on by real time, and OnGUI draws it.
            if (fadeAge >= 0f) fadeAge += Step;

            // With no move, the lens is back at its setting, and a circle turns the
            // game's own camera.
            if (holding == Still)
            {
                // No move means no drawn-out lens, so the lens is back at the slider.
                drawn = 1f;
                // Only while the game's camera is updating itself, since the heading means nothing
                // to a camera held still.
                if (move.Value == Circle && cam.updateActive)
                    cam.camHdg += round.Value * Mathf.Deg2Rad * Time.deltaTime;
            }

            // ---- The picture ----
            float high = High;
            // The camera the lens effect is put on; in the cockpit it becomes the cockpit camera,
            // if one is enabled.
            Camera camera = cam.mainCamera;

            // The angle of view, by the lens and the sensor. In the cockpit the lens is
            // read off the cockpit camera instead.
            if (inside)
            {
                var cockpit = Cockpit();
                if (cockpit != null) camera = cockpit;
                // The cockpit's zoom is read back as a focal length on the same sensor, and shown
                // as the lens.
                lensNow = Focal(camera.fieldOfView, high);
            }
            else
            {
                // A change of more than 0.02° that this class did not make counts as the game's
                // zoom, and the ring is turned to match.
                if (holding == Still && angleSet > 0f
                    && Mathf.Abs(cam.FieldOfView - angleSet) > 0.02f)
                    focal.Value = Focal(cam.FieldOfView, high);   // the game's zoom moved it: the ring follows
                // A flown path carries its own lens. Otherwise it is the slider's lens times the
                // draw-out: 50 mm drawn out ×4 is 200 mm.
                lensNow = holding == Fly ? pathLens : focal.Value * drawn;
                float angleGiven = Angle(lensNow, high);
                // The game's angle is set only when it is more than 0.005° away, so tiny
                // differences are not set again every frame.
                if (Mathf.Abs(cam.FieldOfView - angleGiven) > 0.005f) cam.SetFoV(angleGiven);
                angleSet = angleGiven;
            }
            float angle = Angle(lensNow, high);

            // The distance the focus is wanted at: the hand's, the cockpit's, the ship's
            // or the middle's.
            float wanted = hand.Value;
            // Focus by hand keeps the slider's distance. The other two choices measure it each
            // frame.
            if (focus.Value != 2)
            {
                if (inside)
                    wanted = Within(camera != cam.mainCamera ? camera : null, cam);
                else
                {
                    Transform eye = cam.mainCamera.transform;
                    // The distance to the ship's centre of mass, or 50 m when there is no ship.
                    wanted = flying != null ? Vector3.Distance(eye.position, flying.CoM) : 50f;
                    RaycastHit hit;
                    // A ray straight out of the middle of the picture, up to 60 km, against a
                    // fixed layer mask, with triggers ignored.
                    if (Physics.Raycast(eye.position, eye.forward, out hit, 60000f, 163841,
                        QueryTriggerInteraction.Ignore))
                    {
                        // Focus on the middle takes whatever the ray hits. Focus on the ship takes
                        // the hit only when it is on the flown ship, so the near hull rather than
                        // the centre of mass is in focus. With no hit, the middle focuses at 60
                        // km.
                        if (focus.Value == 1 || flying != null && hit.rigidbody != null
                            && hit.rigidbody.GetComponentInParent<Vessel>() == flying)
                            wanted = hit.distance;
                    }
                    else if (focus.Value == 1) wanted = 60000f;
                }
            }
            focusWanted = wanted;

            // A change of what the focus is on is pulled over the rack's time; else the
            // focus follows at the focus speed. Both go in dioptres.
            if (focus.Value != focusWas)
            {
                // A change of focus choice starts a rack, from where the focus is now.
                focusWas = focus.Value;
                rackFrom = focusAt;
                rackAge = 0f;
            }
            // The rack moves from one distance to the other in dioptres with a smoothstep. From 10
            // m to 100 m, halfway through the time it is at 1/0.055 ≈ 18 m, not 55 m, as a focus
            // ring turns.
            if (rack.Value > 0.05f && rackAge < rack.Value)
            {
                rackAge += Step;
                float pulled = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(rackAge / rack.Value));
                focusAt = 1f / Mathf.Lerp(1f / Mathf.Max(rackFrom, 0.1f), 1f / Mathf.Max(wanted, 0.1f), pulled);
            }
            else
            {
                // Exponential easing in dioptres, so the same rate works near and far. With a
                // focus speed of 4 at 60 frames a second, each frame closes about 6.5% of the gap.
                float follow = 1f - Mathf.Exp(-pull.Value * Step);
                focusAt = 1f / Mathf.Lerp(1f / Mathf.Max(focusAt, 0.1f), 1f / Mathf.Max(wanted, 0.1f), follow);
            }

            // The frame rate is exact while capturing at a fixed rate. Otherwise it is a running
            // average that moves a tenth of the way each frame, with the delta clamped so the rate
            // stays between 5 and 500.
            if (Time.captureFramerate > 0) frames = Time.captureFramerate;
            else frames += (1f / Mathf.Clamp(Time.unscaledDeltaTime, 0.002f, 0.2f) - frames) * 0.1f;

            // The shutter's angle: 360° is open for a whole frame.
            float shuttered = Mathf.Clamp(360f * frames / shutter.Value, 0f, 360f);
            // The Look below is built from these values.
            float lensCharacter = character.Value;
            // 1 at f/1, 0 from f/4 upwards: f/2.8 gives 0.4, which deepens the corners.
            float wideOpen = Mathf.Clamp01((4f - stop.Value) / 3f);
            float focusSent = focusAt;
            float dark;
            float grain = Grain(speed.Value, out dark);
            // The focus sent is never beyond the main camera's far clip plane; the readout still
            // uses focusAt.
            if (!inside && cam.mainCamera != null && focusAt > cam.mainCamera.farClipPlane)
                focusSent = cam.mainCamera.farClipPlane;
            // The shutter opens only above 4°. Corners go from 0.48 to 1 times the lens character
            // as the lens opens. Bend applies only below 35 mm and is full at 12 mm: 24 mm gives
            // (35−24)/23 ≈ 0.48 of it. Bend is 0 in the cockpit.
            var look = new Keystone.Look
            {
                focal = lensNow,
                sensorHigh = high,
                stop = stop.Value,
                focus = focusSent,
                blur = bokeh.Value,
                open = shuttered > 4f ? shuttered / 360f : 0f,
                grain = grain * Of(grainBy, 1f),
                corners = lensCharacter * (0.48f + 0.52f * wideOpen) * Of(cornersBy, 1f),
                fringe = lensCharacter * Of(fringeBy, 1f),
                bend = inside ? 0f : lensCharacter * Mathf.Clamp01((35f - lensNow) / 23f) * Of(bendBy, 1f)
            };
            if (darkable)
            {
                // A Keystone without the darkening field throws inside Darker, and the darkening
                // is not tried again.
                try { Darker(ref look, dark); } catch (Exception) { darkable = false; }
            }

            // The exposure by the camera, in stops from full sun's (f/16, 1/100 s, ISO 100).
            stops = float.NaN;
            if (exposure.Value == 1)
            {
                // Light let in goes as ISO × time / f². With the shutter set to 1/100 s, f/16 on
                // ISO 100 gives 100 × 0.01 / 256 = 1/256, nought stops. At 1/120 s, f/2.8 on ISO
                // 800 it is about 7.8 stops over, or 1.8 stops with a 6-stop filter.
                float light = speed.Value * (1f / shutter.Value) / (stop.Value * stop.Value);
                const float sun = 1f / 256f;
                stops = Mathf.Clamp(Mathf.Log(light / sun, 2f) - filter.Value, -10f, 10f);
                // A grade that asks only for the exposure, set by hand, under the page's name.
                Keystone.Grade grade = Keystone.Grade.None;
                grade.exposure = stops;
                grade.byHand = true;
                Keystone.Film.Ask("Cinema Camera", grade);
            }

            // The best lens effect at hand draws the blur, the smear and the grain.
            var best = Keystone.Lens.Best;
            // The old effect is turned off before the new one takes over, so two effects never run
            // at once.
            if (best != lens)
            {
                if (lens != null) lens.Off();
                lens = best;
            }
            // Applied every frame to the camera chosen above, the cockpit's when inside.
            if (lens != null) lens.Use(camera, look);
            // Lamp flares are drawn only outside the ship, and turned off in the cockpit.
            if (!inside) Flares.Use(cam.mainCamera, flares.Value, stop.Value, character.Value);
            else Flares.Off();

            // The viewfinder's meter, read only while it is shown.
            bool mustMeter = viewing && meter.Value != 0;
            // The camera's exposure is passed to the meter only when it is being set and a film
            // effect exists to set it.
            bool filmSet = !float.IsNaN(stops) && Keystone.Film.Best != null;
            if (mustMeter)
            {
                gauge.Spot = meter.Value == 2;
                // Uncovered narrows the metered area to the picture between the bars.
                gauge.Use(camera, filmSet ? stops : 0f, Uncovered());
                if (!float.IsNaN(gauge.Reading))
                {
                    // The reading is shifted by how far the exposure now (stops) is from the
                    // exposure gauge.ReadingExposure gives for that reading.
                    float reading = gauge.Reading + (filmSet ? stops - gauge.ReadingExposure : 0f);
                    // Starts at the first reading, then moves towards each new one at a rate of 6
                    // per second.
                    metered = float.IsNaN(metered) ? reading
                        : metered + (reading - metered) * (1f - Mathf.Exp(-6f * Step));
                }
            }
            else
            {
                // Off whenever the meter is not shown, so it reads nothing while hidden.
                gauge.Off();
                metered = float.NaN;
            }

            // The depth of field, from the hyperfocal distance, in millimetres.
            float f = lensNow, n = stop.Value;
            // The circle of confusion is 0.03 mm on a 24 mm high sensor, scaled with the sensor's
            // height.
            float circle = 0.03f * high / 24f;
            // H = f²/(N·c) + f in millimetres. 50 mm at f/2.8 on full frame gives about 29.8 m.
            float hyperfocal = f * f / (n * circle) + f;
            float focusMm = focusAt * 1000f;
            // Focused at 10 m on that lens, the near edge is about 7.5 m and the far edge about
            // 15.0 m. Focused at H or beyond, everything from the near edge out is sharp.
            float nearEdge = focusMm * (hyperfocal - f) / (hyperfocal + focusMm - 2f * f);
            float farEdge = focusMm >= hyperfocal ? float.PositiveInfinity
                : focusMm * (hyperfocal - f) / (hyperfocal - focusMm);

            // Built while running, for Panel. Metres writes 12345 m as "12 km", 1500 as "1.5 km",
            // 250 as "250 m" and 42 as "42.0 m". The shutter note appears only when the shutter
            // would stay open longer than a frame.
            readout = Doing(true) + lensNow.ToString("F0") + " mm on "
                + (Bodies.SensorSaid() ?? Sensors[sensor.Value])
                + ": " + angle.ToString(angle < 3f ? "F2" : "F1")
                + "° from top to bottom. In focus at " + Metres(focusAt)
                + "; sharp from " + Metres(nearEdge / 1000f) + " to "
                + (float.IsInfinity(farEdge) ? "as far as can be seen" : Metres(farEdge / 1000f)) + ". Shutter open for "
                + (shuttered / 360f * 100f).ToString("F0") + "% of each frame"
                + (360f * frames / shutter.Value > 360f
                    ? " (all a frame has: the game is drawing " + frames.ToString("F0") + " a second)" : "") + "."
                + (float.IsNaN(stops) ? ""
                    : Keystone.Film.Best == null
                        ? "\n<color=#ffc080>The exposure cannot be set by the camera here. " + Keystone.Film.WhyNot + "</color>"
                        : "\nExposure by the camera: " + (Mathf.Abs(stops) < 0.15f
                            ? "what full sun wants."
                            : Mathf.Abs(stops).ToString("F1") + (stops > 0f ? " stops over" : " stops under")
                                + " what full sun wants" + (filter.Value > 0.05f ? ", with the filter." : ".")))
                + (mustMeter && !float.IsNaN(metered)
                    ? "\nThe meter" + (meter.Value == 2 ? " (spot)" : "") + " reads " + Signed(metered)
                        + ": the picture comes out "
                        + (Mathf.Abs(metered) < 0.15f ? "as bright as a middle grey."
                            : Mathf.Abs(metered).ToString("F1") + (metered > 0f ? " stops lighter" : " stops darker") + " than a middle grey.")
                    : "")
                + (lens == null ? "\n<color=#ffc080>Only the angle of view and the bars are working: there is nothing here to blur the picture. " + Keystone.Lens.WhyNot + " Installing the TUFX mod gives the camera the rest.</color>"
                    : lens == Keystone.Lens.Own ? ""
                    : "\n(The blur, the smear and the grain are being done by " + lens.Name + ".)");
        }

        // A distance, in the way the viewfinder's readout puts it down.
        private static string Metres(float m) => m >= 10000f ? (m / 1000f).ToString("F0") + " km"
            : m >= 1000f ? (m / 1000f).ToString("F1") + " km" : m >= 100f ? m.ToString("F0") + " m" : m.ToString("F1") + " m";
        // A signed reading the way the viewfinder puts it: "±" for one too small to sign.
        private static string Signed(float v) => (v >= 0.05f ? "+" : v <= -0.05f ? "-" : "±") + Mathf.Abs(v).ToString("F1");

        // What the camera is doing: in words for the readout, or in capitals for the
        // viewfinder, where a change just made is said for a moment instead.
        private string Doing(bool words)
        {
            // In the viewfinder, a notice from Flash takes the place of the move for two seconds;
            // the readout always says the move.
            if (!words && Time.unscaledTime < saidUntil) return said;
            if (inside)
                return words ? "In the cockpit: the cockpit's own zoom is the lens, and the inside and the view through the windows go through it together. "
                    : "IN THE COCKPIT";
            // Each held move has a line for the page and a short one in capitals for the
            // viewfinder, from far, drawn, pairWhat or pathTime.
            switch (holding)
            {
                case Stay:
                    return words ? "The camera is staying where it was left, " + Metres(far) + " from the ship" + (drawn > 1.02f ? ", its lens drawn out to follow" : "") + ". "
                        : "STAYING   " + Metres(far).ToUpperInvariant() + " OFF";
                case Drift:
                    return words ? "The camera is drifting where it was left, at the speed the ship had then, " + Metres(far) + " from the ship" + (drawn > 1.02f ? ", its lens drawn out to follow" : "") + ". "
                        : "DRIFTING   " + Metres(far).ToUpperInvariant() + " OFF";
                case Track:
                    return words ? "The camera is tracking from afar, on the ground " + Metres(far) + " from the ship, its lens at " + (focal.Value * drawn).ToString("F0") + " mm. "
                        : "TRACKING   " + Metres(far).ToUpperInvariant() + " OFF";
                case Chase:
                    return words ? "The camera is chasing the ship, " + Metres(far) + " off, keeping its station a moment behind its every change. "
                        : "CHASE   " + Metres(far).ToUpperInvariant() + " OFF";
                case Pair:
                    return words ? "The camera has the ship and " + pairWhat + " in the picture, " + Metres(far) + " behind the ship. "
                        : "WITH " + pairWhat.ToUpperInvariant();
                case Mount:
                    return words ? "The camera is fixed to the ship's " + (mountOn != null && mountOn.partInfo != null ? mountOn.partInfo.title : "part") + ". "
                        : "ON THE SHIP";
                case Fly:
                    // Past its span, the path has been flown, and FlyPath keeps the camera at the
                    // last point.
                    bool over = pathTime >= span.Value;
                    return words
                        ? (over ? "The path has been flown: the camera stays at its last point, going along with the ship, until the move is changed. "
                            : "Flying the path: " + pathTime.ToString("F1") + " of " + span.Value.ToString("F0") + " s. ")
                        : (over ? "PATH FLOWN" : "PATH   " + pathTime.ToString("F1") + " / " + span.Value.ToString("F0") + " S");
                // No move is held: Circle is said only while it is the choice, and anything else
                // says nothing.
                default:
                    return move.Value == Circle ? (words ? "The camera is going round the ship. " : "CIRCLING") : "";
            }
        }

        // Said for a moment, the way the page says its own actions.
        private void Flash(string words)
        {
            // Shown in the viewfinder for two seconds, in green, instead of the move.
            said = words;
            saidUntil = Time.unscaledTime + 2f;
        }

        // The focus distance in the cockpit: what the cockpit's own reckoning finds, else
        // what lies straight ahead of the camera, else as far as can be seen.
        private float Within(Camera cockpit, FlightCamera camera)
        {
            // The cockpit's own measure comes first, at no less than 5 cm. Without one, a ray from
            // the flight camera is used, at no less than 0.5 m. With nothing hit, the focus goes
            // to 60 km.
            float measured = within.Distance(cockpit);
            if (measured > 0f) return Mathf.Max(measured, 0.05f);
            Transform eye = camera.transform;
            RaycastHit hit;
            if (Physics.Raycast(eye.position, eye.forward, out hit, 60000f, 163841, QueryTriggerInteraction.Ignore))
                return Mathf.Max(hit.distance, 0.5f);
            return 60000f;
        }

        // ---- Lifecycle ----

        private void Begin(FlightCamera camera)
        {
            // In the cockpit, the flight angle the camera manager keeps is the one to restore, not
            // the cockpit's own.
            angleBefore = camera.FieldOfView;
            if (Inside() && CameraManager.Instance != null && CameraManager.Instance.existingFlightFoV > 0f)
                angleBefore = CameraManager.Instance.existingFlightFoV;
            leastBefore = camera.fovMin;
            // The game's least angle is set to 1° for the narrow angles long lenses need. Stop
            // puts back the one saved here.
            camera.fovMin = 1f;
            angleSet = -1f;
            holding = Still;
            Vessel ship = FlightGlobals.ActiveVessel;
            // The focus starts on the ship, so the first frames do not rack in from nowhere.
            focusAt = ship != null ? Vector3.Distance(camera.mainCamera.transform.position, ship.CoM) : 20f;
            // Set last, so LateUpdate sees a running camera only once the saved values are in
            // place.
            running = true;
        }

        // Takes the camera out of the game's hands for a move. False where the move
        // cannot be made, said why where that helps.
        private bool Hold(FlightCamera camera, Vessel ship, int how)
        {
            // Each move starts from where the camera is now, in world space.
            Vector3d at = camera.transform.position;
            if (how == Stay)
            {
                // A Stay needs a world. The spot over it is kept as latitude, longitude and
                // altitude, then falls through to the shared part at the end.
                if (ship.mainBody == null) return false;
                stayOn = ship.mainBody;
                stayLat = stayOn.GetLatitude(at, false);
                stayLon = stayOn.GetLongitude(at, false);
                stayHigh = stayOn.GetAltitude(at);
            }
            else if (how == Track)
            {
                CelestialBody body = ship.mainBody;
                if (body == null) return false;
                Vector3d shipAt = ship.CoMD;
                // Local up, north along the world's axis, and east across them, at the ship.
                Vector3d up = (shipAt - body.position).normalized;
                Vector3d north = Vector3d.Exclude(up, body.transform.up).normalized;
                Vector3d east = Vector3d.Cross(up, north);
                Vector3d way = Vector3d.Exclude(up, ship.srf_velocity);
                // The ship's way over the ground, when faster than 20 m/s; otherwise east.
                Vector3d along = way.magnitude > 20d ? way.normalized : east;
                // To the side of the ship's way, on the sun's side, so the sun is behind the camera.
                Vector3d aside = Vector3d.Cross(up, along).normalized;
                CelestialBody sun = Planetarium.fetch != null ? Planetarium.fetch.Sun : null;
                // When the side points away from the sun it is turned round, so the sun is behind
                // the camera.
                if (sun != null && Vector3d.Dot(aside, (sun.position - shipAt).normalized) < 0d)
                    aside = -aside;
                double distance = Mathf.Clamp(trackFar.Value, 0.5f, 15f) * 1000d;
                Vector3d spot = shipAt + aside * distance;
                stayOn = body;
                stayLat = body.GetLatitude(spot, false);
                stayLon = body.GetLongitude(spot, false);
                double ground = body.TerrainAltitude(stayLat, stayLon, true);
                // On a world with an ocean, ground below sea level counts as the sea's surface.
                if (body.ocean && ground < 0d) ground = 0d;
                // High enough to see the ship over the ground between, up to 300 m.
                double height = ground + 10d;
                double shipHigh = body.GetAltitude(shipAt);
                // Eleven points along the line from the spot to the ship. At each fraction t, the
                // sight line at height h(1−t) + t·shipHigh must clear the ground there plus 5 m,
                // so h ≥ (under + 5 − t·shipHigh)/(1 − t).
                for (int i = 1; i < 12; i++)
                {
                    double t = i / 12d;
                    Vector3d between = spot + (shipAt - spot) * t;
                    double under = body.TerrainAltitude(body.GetLatitude(between, false), body.GetLongitude(between, false), true);
                    if (body.ocean && under < 0d) under = 0d;
                    if (t < 0.999) height = Math.Max(height, (under + 5d - t * shipHigh) / (1d - t));
                }
                // No more than 300 m above the ground at the spot.
                stayHigh = Math.Min(height, ground + 300d);
                // The lens that has the ship a third of the picture high from there.
                float length = Length(ship, 4f, 1f);
                // The lens that makes the ship a third of the picture high. A 30 m ship seen from
                // 4 km on a 24 mm sensor needs 24·4000/90 ≈ 1067 mm.
                float filling = High * (float)distance / (3f * length);
                Vector3d standAt = body.GetWorldSurfacePosition(stayLat, stayLon, stayHigh);
                // stayFar is the distance at which the set lens would frame the ship that way. At
                // 50 mm, 4000 × 50/1067 ≈ 187 m, so Place draws the lens out 4000/187 ≈ 21 times,
                // no more than 2400/50 = 48.
                stayFar = Mathf.Max(5f, (float)(standAt - shipAt).magnitude) * focal.Value / Mathf.Max(filling, focal.Value);
                stayLook = Quaternion.LookRotation((Vector3)(shipAt - standAt), (Vector3)up);
                drawn = 1f;
                // Track, Chase, Mount and Pair take the camera here and return without setting
                // gameKept, so Release gives it back without moving it.
                camera.DeactivateUpdate();
                holding = how;
                return true;
            }
            else if (how == Chase)
            {
                if (ship.mainBody == null) return false;
                Vector3 fwd, up, side;
                ChaseFrame(ship, out fwd, out up, out side);
                Vector3 from = camera.transform.position - ship.CoM;
                // Nearer than 12 m, the station is set 30 m behind, 6 m up and 8 m to the side in
                // the chase's axes.
                if (from.magnitude < 12f) from = -fwd * 30f + up * 6f + side * 8f;
                // The station in the ship's axes, so it turns with the ship's way.
                chaseAt = new Vector3(Vector3.Dot(from, fwd), Vector3.Dot(from, up), Vector3.Dot(from, side));
                chasePos = from;
                chaseVel = Vector3.zero;
                // Seeds the acceleration, so the first frame does not see a jump.
                chaseLastVel = (Vector3)ship.srf_velocity;
                stayOn = ship.mainBody;
                stayLook = camera.transform.rotation;
                stayFar = from.magnitude;
                drawn = 1f;
                camera.DeactivateUpdate();
                holding = how;
                return true;
            }
            else if (how == Mount)
            {
                Part nearest = null;
                float nearestAway = float.MaxValue;
                // The part whose origin is nearest the camera.
                foreach (Part part in ship.parts)
                {
                    if (part == null) continue;
                    float away = Vector3.Distance(part.transform.position, camera.transform.position);
                    if (away < nearestAway)
                    {
                        nearestAway = away;
                        nearest = part;
                    }
                }
                if (nearest == null) return false;
                // Beyond 60 m the move is refused, and the page is told how far off the camera is.
                if (nearestAway > 60f)
                {
                    Flash("TOO FAR");
                    told = "The camera is " + Metres(nearestAway) + " from the ship: bring it within 60 m of the part it is to be fixed to, looking the way it is to look, then choose the move.";
                    return false;
                }
                mountOn = nearest;
                mountAway = false;
                // The camera's place and turn in the part's own space, applied again each frame by
                // Mounted and BeforeDrawing.
                mountAt = nearest.transform.InverseTransformPoint(camera.transform.position);
                mountTurn = Quaternion.Inverse(nearest.transform.rotation) * camera.transform.rotation;
                stayOn = ship.mainBody;
                stayLook = camera.transform.rotation;
                stayFar = nearestAway;
                drawn = 1f;
                camera.DeactivateUpdate();
                holding = how;
                return true;
            }
            else if (how == Pair)
            {
                if (ship.mainBody == null) return false;
                Vector3d target;
                string what;
                // With nothing to frame, the move is refused and the page says why.
                if (!PairTarget(ship, out target, out what))
                {
                    Flash("NO TARGET");
                    told = "There is nothing to frame with the ship: set a target (a craft, a docking port or a world), or come near another craft or the pad.";
                    return false;
                }
                // The spring starts where the camera is, at rest, so it swings from there to its
                // place.
                pairPos = camera.transform.position - ship.CoM;
                pairVel = Vector3.zero;
                pairLift = Vector3.zero;
                stayOn = ship.mainBody;
                stayLook = camera.transform.rotation;
                stayFar = pairPos.magnitude;
                drawn = 1f;
                camera.DeactivateUpdate();
                holding = how;
                return true;
            }
            else if (how == Drift)
            {
                CelestialBody body = ship.mainBody;
                if (body == null || ship.orbit == null) return false;
                // An orbit of its own, from where the camera is, at the speed the ship has.
                double now = Planetarium.GetUniversalTime();
                var orbit = new Orbit();
                // An orbit of its own around the ship's world, from the camera's position and the
                // ship's orbital velocity now. The position is swizzled to xzy, as the game's
                // Orbit takes its state vectors.
                orbit.UpdateFromStateVectors((at - body.position).xzy, ship.orbit.getOrbitalVelocityAtUT(now), body, now);
                // An orbit that comes out as NaN is refused, not flown.
                if (double.IsNaN(orbit.semiMajorAxis) || double.IsNaN(orbit.eccentricity)
                    || double.IsNaN(orbit.getPositionAtUT(now).x)) return false;
                drift = orbit;
                stayOn = body;
                driftUp = camera.transform.up;
            }
            else
            {
                // A path needs at least one point.
                if (path.Points.Count == 0)
                {
                    Flash("NO PATH YET");
                    told = "There is no path to fly yet: put a point or two first.";
                    return false;
                }
                pathTime = 0f;
                // The path starts on its first point's lens, so the angle does not jump.
                pathLens = path.Points[0].Lens;
            }
            // What Stay, Drift and Fly share: at least 5 m, taken as the size to keep the ship at.
            stayFar = Mathf.Max(5f, Vector3.Distance(camera.transform.position, ship.CoM));
            stayLook = camera.transform.rotation;
            drawn = 1f;
            // The game's local placement, put back by Release when the camera is given back.
            gameAt = camera.transform.localPosition;
            gameLooks = camera.transform.localRotation;
            gameKept = true;
            camera.DeactivateUpdate();
            holding = how;
            return true;
        }

        // Gives the camera back to the game, where it was, if it is to be given back.
        private void Release(FlightCamera camera, bool giveBack)
        {
            // Does nothing when no move is held, so it is safe to call twice.
            if (holding == Still) return;
            // The lens the path ended on becomes the focal slider, clamped to its range, so the
            // picture keeps its framing.
            if (holding == Fly) focal.Value = Mathf.Clamp(pathLens, focal.Least, focal.Most);
            holding = Still;
            drawn = 1f;
            drift = null;
            // When not giving back, as from the cockpit, the game's camera is left where it is.
            if (giveBack && camera != null)
            {
                if (gameKept)
                {
                    camera.transform.localPosition = gameAt;
                    camera.transform.localRotation = gameLooks;
                }
                camera.ActivateUpdate();
            }
            gameKept = false;
            // The game's angle is checked again only after the next one set.
            angleSet = -1f;
        }

        private void End(FlightCamera camera)
        {
            // The choice is cleared first, so LateUpdate does not take the same move again.
            move.Value = Still;
            Release(camera, true);
        }

        // What a move does each frame.
        private void Place(FlightCamera camera, Vessel ship)
        {
            // Fly, Chase, Pair and Mount place the camera their own way. Stay, Track and Drift
            // share the code after them.
            if (holding == Fly)
            {
                FlyPath(camera, ship);
                Shake(camera.transform, ship);
                return;
            }
            if (holding == Chase)
            {
                ChaseShip(camera, ship);
                Shake(camera.transform, ship);
                return;
            }
            if (holding == Pair)
            {
                PairShip(camera, ship);
                Shake(camera.transform, ship);
                return;
            }
            if (holding == Mount)
            {
                Mounted(camera, ship);
                // Mounted may have ended the move.
                if (holding != Mount) return;
                // Only the shake's change is kept, so BeforeDrawing can lay it over where the part
                // is by then.
                Vector3 before = camera.transform.position;
                Quaternion turnedBefore = camera.transform.rotation;
                Shake(camera.transform, ship);
                mountShakeAt = camera.transform.position - before;
                mountShakeTurn = camera.transform.rotation * Quaternion.Inverse(turnedBefore);
                return;
            }

            Vector3d at;
            // Stay and Track stand on a spot that turns with the world. Drift follows its own
            // orbit.
            if (holding == Stay || holding == Track)
                at = stayOn.GetWorldSurfacePosition(stayLat, stayLon, stayHigh);
            else
            {
                at = drift.getPositionAtUT(Planetarium.GetUniversalTime());
                // A drift that has come down to the ground ends.
                if (stayOn.GetAltitude(at) < stayOn.TerrainAltitude(stayOn.GetLatitude(at, false),
                    stayOn.GetLongitude(at, false), !stayOn.ocean) + 2d)
                {
                    // A drift within 2 m of the ground ends.
                    End(camera);
                    return;
                }
            }
            Vector3 toShip = (Vector3)(ship.CoMD - at);
            far = toShip.magnitude;
            // Ends when the ship is over 250 km off, within 1 cm, or over another world.
            if (far > 250000f || far < 0.01f || ship.mainBody != stayOn)
            {
                End(camera);
                return;
            }
            // Stay and Track use the world's up at the camera; Drift uses the camera's up from
            // when it began.
            Vector3 up = holding == Drift ? driftUp : ((Vector3)(at - stayOn.position)).normalized;
            Vector3 way = toShip / far;
            // Looking almost straight up or down, the up is taken from the last look instead, so
            // the roll stays defined.
            Quaternion aim = Quaternion.LookRotation(way,
                Mathf.Abs(Vector3.Dot(way, up)) < 0.995f ? up : stayLook * Vector3.up);
            // A long lens follows more quickly, so the ship stays in its narrow picture.
            float quick = holding == Drift || holding == Track
                ? 7f * Mathf.Clamp(25f / Angle(focal.Value * drawn, High), 1f, 8f) : 7f;
            // Eases the look towards the ship at that rate each frame.
            stayLook = Quaternion.Slerp(stayLook, aim, 1f - Mathf.Exp(-quick * Step));
            Transform rig = camera.transform;
            rig.position = (Vector3)at;
            rig.rotation = stayLook;
            if ((holding == Stay || holding == Track) && keepable)
            {
                // A Keystone without KeepCamera throws inside the catch, and it is not tried
                // again.
                try { KeepStill(); } catch (Exception) { keepable = false; }
            }
            Shake(rig, ship);
            // The draw-out goes no further than a 2400 mm lens; with a 50 mm lens set, that is 48
            // times.
            float most = Mathf.Max(1f, 2400f / focal.Value);
            // The ship is kept at the size it had at stayFar: 400 m off with stayFar 100 m draws
            // the lens out 4 times. Without keep, only Track draws out.
            float drawTo = keep.Value || holding == Track ? Mathf.Clamp(far / stayFar, 1f, most) : 1f;
            // Eased at a rate of 3 per second, so the zoom moves smoothly.
            drawn = Mathf.Lerp(drawn, drawTo, 1f - Mathf.Exp(-3f * Step));
        }

        /// <summary>
        /// Kept in a method of its own, so a Keystone without it throws here, inside Place's catch.
        /// </summary>
        private static void KeepStill() => Keystone.Motion.KeepCamera();

        /// <summary>
        /// Kept in a method of its own, so a Keystone without the grainDark field throws here,
        /// inside LateUpdate's catch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void Darker(ref Keystone.Look look, float dark) => look.grainDark = dark;

        // The chase's axes: the ship's way over the ground (or its nose, slow), up from the
        // world, and the side between them.
        private static void ChaseFrame(Vessel ship, out Vector3 fwd, out Vector3 up, out Vector3 side)
        {
            // Up is away from the world's centre at the ship.
            up = ((Vector3)(ship.CoMD - ship.mainBody.position)).normalized;
            Vector3 velocity = (Vector3)ship.srf_velocity;
            // Above 8 m/s the way over the ground leads. Slower, the ship's nose does, from its
            // reference transform or else its own transform.
            fwd = velocity.magnitude > 8f ? velocity.normalized
                : ship.ReferenceTransform != null ? ship.ReferenceTransform.up : ship.transform.up;
            // Moving almost straight up or down, up is replaced by north on the plane across it,
            // or world forward, so the cross product below stays defined.
            if (Mathf.Abs(Vector3.Dot(fwd, up)) > 0.98f)
            {
                Vector3 north = Vector3.ProjectOnPlane(ship.mainBody.transform.up, up);
                up = north.sqrMagnitude > 0.0001f ? north.normalized : Vector3.forward;
            }
            side = Vector3.Cross(up, fwd).normalized;
            // Up is made square to forward again, so the three axes are at right angles.
            up = Vector3.Cross(fwd, side).normalized;
        }

        // The chase: a spring towards its station behind the ship, thrown back by the
        // ship's own speeding up, slowing and turning.
        private void ChaseShip(FlightCamera camera, Vessel ship)
        {
            float step = Step;
            Vector3 fwd, up, side;
            ChaseFrame(ship, out fwd, out up, out side);
            // The station, turned into world directions from its stored forward, up and side
            // lengths.
            Vector3 station = fwd * chaseAt.x + up * chaseAt.y + side * chaseAt.z;
            Vector3 velocity = (Vector3)ship.srf_velocity;
            // The ship's acceleration over the frame, subtracted from the spring, so that speeding
            // up leaves the camera behind and slowing lets it close in.
            Vector3 speeding = step > 0.0001f ? (velocity - chaseLastVel) / step : Vector3.zero;
            chaseLastVel = velocity;
            // Acceleration over 200 m/s² is ignored.
            if (speeding.magnitude > 200f) speeding = Vector3.zero;
            float quick = 2f / Of(chaseTakes, 2f);
            // Spring 10q² and damping 6.3q make a damping ratio of 6.3/(2√10) ≈ 1. The camera
            // settles without swinging past.
            float spring = 10f * quick * quick;
            float damping = 6.3f * quick;
            // While paused, the spring does not move.
            if (!FlightDriver.Pause)
            {
                Vector3 push = spring * (station - chasePos) - damping * chaseVel - speeding;
                chaseVel += push * step;
                chasePos += chaseVel * step;
                // More than 400 m from its station, the camera is put back on it at rest.
                if ((chasePos - station).magnitude > 400f)
                {
                    chasePos = station;
                    chaseVel = Vector3.zero;
                }
            }
            Transform rig = camera.transform;
            rig.position = ship.CoM + chasePos;
            Vector3 sky = ((Vector3)(ship.CoMD - ship.mainBody.position)).normalized;
            Vector3 toShip = -chasePos.normalized;
            // Looks at the ship, upright by the sky, unless it is looking almost along it.
            Quaternion aim = Quaternion.LookRotation(toShip, Mathf.Abs(Vector3.Dot(toShip, sky)) < 0.995f ? sky : up);
            // The turn eases at a rate of 9, faster than the position's.
            stayLook = Quaternion.Slerp(stayLook, aim, 1f - Mathf.Exp(-9f * step));
            rig.rotation = stayLook;
            far = chasePos.magnitude;
        }

        // On the ship: the camera goes with its part, and ends when the part is gone.
        private void Mounted(FlightCamera camera, Vessel ship)
        {
            Vessel carrier = mountOn != null ? mountOn.vessel : null;
            // Gone when the part is missing or dead, or its craft is missing or unloaded.
            bool gone = mountOn == null || mountOn.State == PartStates.DEAD || carrier == null || !carrier.loaded;
            // A part on another craft counts as gone once that craft is more than 2250 m from the
            // flown ship.
            if (!gone && carrier != ship && (carrier.CoMD - ship.CoMD).magnitude > 2250d) gone = true;
            if (gone)
            {
                Flash("ITS PART IS GONE");
                End(camera);
                return;
            }
            // Said once, when the part's craft is no longer the one flown, for example after
            // undocking or staging.
            if (carrier != ship && !mountAway)
            {
                mountAway = true;
                Flash("ON THE " + (mountOn.partInfo != null ? mountOn.partInfo.title.ToUpperInvariant() : "PART"));
            }
            Transform rig = camera.transform;
            rig.position = mountOn.transform.TransformPoint(mountAt);
            rig.rotation = mountOn.transform.rotation * mountTurn;
            stayLook = rig.rotation;
            far = Vector3.Distance(rig.position, ship.CoM);
        }

        // Before the flight cameras draw, the mounted camera is put on its part again,
        // where the part has got to by then, once a frame.
        private void BeforeDrawing(Camera drawing)
        {
            // Once a frame, for the mounted move only, and never for cameras drawing into a
            // texture.
            if (holding != Mount || mountOn == null || mountDrawn == Time.frameCount
                || drawing.targetTexture != null) return;
            FlightCamera camera = FlightCamera.fetch;
            if (camera == null || camera.cameras == null) return;
            bool found = false;
            // Only the flight camera's own cameras count.
            for (int i = 0; i < camera.cameras.Length; i++)
            {
                if (camera.cameras[i] == drawing)
                {
                    found = true;
                    break;
                }
            }
            if (!found || !keepable) return;
            // Marked before the call, so a failure is not tried again on this frame's other
            // cameras.
            mountDrawn = Time.frameCount;
            try
            {
                PlaceMounted(camera.transform, mountOn.vessel, mountOn.transform.TransformPoint(mountAt),
                    mountOn.transform.rotation * mountTurn, mountShakeAt, mountShakeTurn);
            }
            catch (Exception) { keepable = false; }
        }

        private static void PlaceMounted(Transform rig, Vessel on, Vector3 at, Quaternion turn,
            Vector3 shakeAt, Quaternion shakeTurn)
        {
            // Does nothing while Keystone.Motion.Now is false, leaving the place Mounted set.
            if (!Keystone.Motion.Now || on == null) return;
            // Keystone.Motion carries the point and turn with the craft, and the shake kept in
            // Place is laid over them.
            rig.position = Keystone.Motion.CarryWith(on, at) + shakeAt;
            rig.rotation = shakeTurn * Keystone.Motion.TurnWith(on, turn);
        }

        // What the ship is framed with: the game's target, else the nearest craft within
        // 2.5 km, else the launch pad at home.
        private bool PairTarget(Vessel ship, out Vector3d at, out string what)
        {
            at = Vector3d.zero;
            what = "";
            // The game's target comes first: a world, a craft other than the flown one, or
            // something on a craft, such as a docking port.
            ITargetable target = FlightGlobals.fetch != null ? FlightGlobals.fetch.VesselTarget : null;
            if (target != null)
            {
                var body = target as CelestialBody;
                if (body != null)
                {
                    at = body.position;
                    what = body.bodyName;
                    return true;
                }
                var craft = target as Vessel;
                if (craft != null)
                {
                    // The flown ship targeting itself falls through to the nearest craft.
                    if (craft != ship)
                    {
                        at = craft.CoMD;
                        what = craft.vesselName;
                        return true;
                    }
                }
                else
                {
                    Transform spot = target.GetTransform();
                    Vessel holder = target.GetVessel();
                    // A target on the flown ship itself is skipped.
                    if (spot != null && holder != ship)
                    {
                        at = (Vector3d)spot.position;
                        what = (target is ModuleDockingNode ? "the docking port on " : "")
                            + (holder != null ? holder.vesselName : target.GetName());
                        return true;
                    }
                }
            }
            // The nearest loaded craft under 2.5 km, not dead, not debris and not a flag.
            double nearest = 2500d;
            foreach (Vessel other in FlightGlobals.VesselsLoaded)
            {
                if (other == null || other == ship || other.state == Vessel.State.DEAD
                    || other.vesselType == VesselType.Debris || other.vesselType == VesselType.Flag) continue;
                double away = (other.CoMD - ship.CoMD).magnitude;
                if (away < nearest)
                {
                    nearest = away;
                    at = other.CoMD;
                    what = other.vesselName;
                }
            }
            // A craft was found once it has a name. A craft with an empty name is passed over, and
            // the pad is tried.
            if (what.Length > 0) return true;
            Vector3d pad;
            if (ship.mainBody != null && ship.mainBody.isHomeWorld && Pad(ship.mainBody, out pad))
            {
                double away = (pad - ship.CoMD).magnitude;
                // The pad counts only on the home world, under 30 km off, and over three ship
                // lengths away.
                if (away < 30000d && away > 3d * Length(ship, 4f, 1f))
                {
                    at = pad;
                    what = "the launch pad";
                    return true;
                }
            }
            return false;
        }

        private static bool Pad(CelestialBody home, out Vector3d at)
        {
            at = Vector3d.zero;
            PSystemSetup setup = PSystemSetup.Instance;
            if (setup == null || setup.SpaceCenterFacilityLaunchSites == null) return false;
            // The launch site named LaunchPad on the home world, and its spawn point of the same
            // name.
            foreach (var facility in setup.SpaceCenterFacilityLaunchSites)
            {
                if (facility == null || facility.name != "LaunchPad" || facility.spawnPoints == null
                    || facility.hostBody != home) continue;
                foreach (var spawn in facility.spawnPoints)
                {
                    if (spawn == null || spawn.name != "LaunchPad") continue;
                    // Its position is worked out on first use; without one there is no pad.
                    if (!spawn.latlonaltSet) spawn.SetSpawnPointLatLonAlt();
                    if (!spawn.latlonaltSet) return false;
                    at = home.GetWorldSurfacePosition(spawn.latitude, spawn.longitude, spawn.altitude);
                    return true;
                }
            }
            return false;
        }

        // The ship's length: twice its furthest part's distance from its centre of mass.
        private static float Length(Vessel ship, float least = 4f, float ends = 1f)
        {
            // At least the given least. Each part adds ends to its distance: a part 10 m from the
            // centre of mass, with ends of 1, makes 22 m.
            float length = least;
            foreach (Part part in ship.parts)
            {
                if (part != null)
                    length = Mathf.Max(length, 2f * (Vector3.Distance(part.transform.position, ship.CoM) + ends));
            }
            return length;
        }

        // The ship and its target: the camera behind the ship and off to a side, far
        // enough that the ship fills a fifth of the picture, swung round so the two are
        // apart by four tenths of it.
        private void PairShip(FlightCamera camera, Vessel ship)
        {
            float step = Step;
            Vector3d target;
            // Each frame, the target is looked for again and its name refreshed; the move ends
            // when there is none.
            if (!PairTarget(ship, out target, out pairWhat))
            {
                End(camera);
                return;
            }
            Vector3d toTarget = target - ship.CoMD;
            float apart = (float)toTarget.magnitude;
            // Within half a metre, the two cannot be framed apart.
            if (apart < 0.5f)
            {
                End(camera);
                return;
            }
            Vector3 toward = (Vector3)(toTarget / apart);
            Vector3 up = ((Vector3)(ship.CoMD - ship.mainBody.position)).normalized;
            // Up, and the last lift, each flattened onto the plane across the line to the target.
            Vector3 upAcross = Vector3.ProjectOnPlane(up, toward);
            Vector3 liftAcross = Vector3.ProjectOnPlane(pairLift, toward);
            // With no last lift, the orbit's normal is used (or world forward); the orbit normal
            // is swizzled to xzy, as the game keeps it.
            if (liftAcross.sqrMagnitude < 1e-6f)
                liftAcross = Vector3.ProjectOnPlane(ship.orbit != null
                    ? (Vector3)ship.orbit.GetOrbitNormal().xzy : Vector3.forward, toward);
            // The world's up leads while it is well across the line: all of it from 0.3 across,
            // none below 0.1.
            float level = Mathf.Clamp01((upAcross.magnitude - 0.1f) / 0.2f);
            Vector3 lift = upAcross.normalized * level + liftAcross.normalized * (1f - level);
            lift = lift.sqrMagnitude > 0.25f ? lift.normalized : liftAcross.normalized;
            pairLift = lift;
            // The side, turned towards the sun as Track's is.
            Vector3 aside = Vector3.Cross(toward, lift);
            CelestialBody sun = Planetarium.fetch != null ? Planetarium.fetch.Sun : null;
            if (sun != null && Vector3.Dot(aside, (Vector3)(sun.position - ship.CoMD).normalized) < 0f)
                aside = -aside;
            // 35° from straight up, towards the sun's side.
            Vector3 off = (lift * Mathf.Cos(0.61086524f) + aside * Mathf.Sin(0.61086524f)).normalized;
            // The angle of view in radians, about 0.47 at 50 mm on full frame.
            float view = Angle(focal.Value * drawn, High) * Mathf.Deg2Rad;
            // The distance behind at which the ship fills a fifth of the picture: a 10 m ship at
            // 0.47 rad needs 10/0.094 ≈ 106 m, within 6 to 3000 m.
            float back = Mathf.Clamp(Length(ship, 1.5f, 0.4f) / (0.2f * view), 6f, 3000f);
            // The two are to be four tenths of the view apart, about 0.19 rad here.
            float wanted = 0.4f * view;
            float low = 0.02f, most = 1.4f;
            // Halves the swing 16 times between 0.02 and 1.4 rad, to within about 2·10⁻⁵. The
            // swing s is sought where s − atan2(back·sin s, apart + back·cos s), the angle at the
            // camera between ship and target, equals the wanted one.
            for (int i = 0; i < 16; i++)
            {
                float mid = 0.5f * (low + most);
                if (mid - Mathf.Atan2(back * Mathf.Sin(mid), apart + back * Mathf.Cos(mid)) < wanted) low = mid;
                else most = mid;
            }
            float swing = 0.5f * (low + most);
            // The camera's place: back along the line away from the target, swung out towards off
            // by the swing.
            Vector3 place = -toward * (back * Mathf.Cos(swing)) + off * (back * Mathf.Sin(swing));
            float quick = 3f / Of(pairTakes, 3f);
            // Spring 4q² and damping 4q make a damping ratio of exactly 1.
            float spring = 4f * quick * quick;
            float damping = 4f * quick;
            if (!FlightDriver.Pause)
            {
                pairVel += (spring * (place - pairPos) - damping * pairVel) * step;
                pairPos += pairVel * step;
                // More than 5 km from its place, the camera is put on it at rest.
                if ((pairPos - place).magnitude > 5000f)
                {
                    pairPos = place;
                    pairVel = Vector3.zero;
                }
            }
            // Kept at least 2 m over the ground or the sea.
            Vector3 at = ship.CoM + pairPos;
            CelestialBody body = ship.mainBody;
            Vector3d atD = at;
            double lat = body.GetLatitude(atD, false);
            double lon = body.GetLongitude(atD, false);
            double height = body.GetAltitude(atD);
            double ground = body.TerrainAltitude(lat, lon, true);
            if (body.ocean && ground < 0d) ground = 0d;
            // Lifted along up to 2 m above the ground or sea, and the spring is moved with it.
            if (height < ground + 2d)
            {
                at += up * (float)(ground + 2d - height);
                pairPos = at - ship.CoM;
            }
            Transform rig = camera.transform;
            rig.position = at;
            // Looking between the two.
            Vector3 toShip = (ship.CoM - at).normalized;
            Vector3 toOther = ((Vector3)target - at).normalized;
            // Aims halfway between the ship and the target. When they lie nearly opposite, it aims
            // at the ship.
            Vector3 aim = toShip + toOther;
            aim = aim.sqrMagnitude < 0.5f ? toShip : aim.normalized;
            Vector3 skyUp = Vector3.ProjectOnPlane(up, aim);
            Vector3 keptUp = Vector3.ProjectOnPlane(stayLook * Vector3.up, aim);
            // The sky's up leads while it is well across the aim; otherwise the last look's up,
            // and failing both, the lift.
            float upright = Mathf.Clamp01((skyUp.magnitude - 0.05f) / 0.15f);
            Vector3 aimUp = skyUp.normalized * upright + keptUp.normalized * (1f - upright);
            if (aimUp.sqrMagnitude < 0.25f) aimUp = Vector3.ProjectOnPlane(lift, aim);
            // The turn eases at a rate of 6.
            stayLook = Quaternion.Slerp(stayLook, Quaternion.LookRotation(aim, aimUp), 1f - Mathf.Exp(-6f * step));
            rig.rotation = stayLook;
            far = (ship.CoM - at).magnitude;
        }

        // The hands' wander and sway, and the engines' roar once its sound has come,
        // turned onto the camera; less through a long lens's narrow picture.
        private void Shake(Transform rig, Vessel ship)
        {
            float now = Time.time;
            float hands = shaky.Value;
            // The roar is worked out at most ten times a second, from every running engine on
            // loaded craft within 6 km.
            if (Time.unscaledTime - roarLooked > 0.1f)
            {
                roarLooked = Time.unscaledTime;
                float loud = 0f;
                Vector3 here = rig.position;
                foreach (Vessel craft in FlightGlobals.VesselsLoaded)
                {
                    if (craft == null || craft.parts == null) continue;
                    float away = Vector3.Distance(here, craft.CoM);
                    if (away > 6000f) continue;
                    foreach (Part part in craft.parts)
                    {
                        if (part == null) continue;
                        for (int i = 0; i < part.Modules.Count; i++)
                        {
                            var engine = part.Modules[i] as ModuleEngines;
                            if (engine == null) continue;
                            // Written this way, a thrust of NaN also counts as not running.
                            if (!(engine.finalThrust > 1f))
                            {
                                litAt.Remove(engine);
                                continue;
                            }
                            float lit;
                            if (!litAt.TryGetValue(engine, out lit))
                            {
                                lit = now;
                                litAt[engine] = lit;
                            }
                            // Heard once the sound has come so far.
                            if (!(now - lit < away / 340f))
                                loud += engine.finalThrust / Mathf.Max(away, 25f);
                        }
                    }
                }
                // Logarithmic: loud 9.9 gives log10(100)/3 ≈ 0.67, and 99.9 or more gives 1.
                roar = Mathf.Clamp01(Mathf.Log10(1f + 10f * loud) / 3f);
            }
            // Nothing to do with steady hands and no roar.
            if (hands <= 0.001f && roar <= 0.01f) return;
            // From 50 to 300 mm: dividing by the zoom and multiplying by its root leaves the turn
            // divided by the root, so at 300 mm it is about 2.4 times smaller. Roll is not scaled.
            float zoom = Mathf.Clamp(lensNow / 50f, 1f, 6f);
            // The hands give slow Perlin wander plus a breathing sway of about a quarter cycle a
            // second, in degrees.
            float pitch = hands * 0.32f * (Mathf.PerlinNoise(now * 0.45f, 1.3f) - 0.5f) * 2f
                + hands * 0.08f * Mathf.Sin(now * 1.55f);
            float yaw = hands * 0.28f * (Mathf.PerlinNoise(now * 0.5f, 7.1f) - 0.5f) * 2f
                + hands * 0.12f * Mathf.Sin(now * 1.57f + 0.4f);
            float rollBy = hands * 0.4f * (Mathf.PerlinNoise(now * 0.3f, 11.7f) - 0.5f) * 2f;
            // The roar's shake grows with its square and is far quicker noise than the hands'.
            float rumble = roar * roar * 1.1f * Of(roarBy, 1f);
            pitch += rumble * (Mathf.PerlinNoise(now * 17f, 3.3f) - 0.5f) * 2f;
            yaw += rumble * (Mathf.PerlinNoise(now * 19f, 5.9f) - 0.5f) * 2f;
            rollBy += 0.5f * rumble * (Mathf.PerlinNoise(now * 13f, 8.2f) - 0.5f) * 2f;
            // Laid over the rotation already set for the frame, which is set again every frame, so
            // the shake does not build up.
            rig.rotation = rig.rotation * Quaternion.Euler(yaw / zoom * Mathf.Sqrt(zoom),
                pitch / zoom * Mathf.Sqrt(zoom), rollBy);
        }

        // The path, flown in the ship's frame over its span, stopping at its last point.
        private void FlyPath(FlightCamera camera, Vessel ship)
        {
            // A path emptied or a ship without a world ends the move.
            if (path.Points.Count == 0 || ship.mainBody == null)
            {
                End(camera);
                return;
            }
            // Time flown stops one second past the span and does not run while paused.
            if (!FlightDriver.Pause) pathTime = Mathf.Min(pathTime + Step, span.Value + 1f);
            Vector3 at;
            Quaternion aim;
            float lensAt;
            // The fraction flown is passed on unclamped, up to (span + 1)/span.
            path.At(span.Value > 0f ? pathTime / span.Value : 1f, out at, out aim, out lensAt);
            // The path's points are in a frame given by its Turns kind and the ship, so the path
            // goes along with the ship.
            Quaternion frame = CinePath.Frame(path.Turns, ship);
            Transform rig = camera.transform;
            rig.position = (Vector3)ship.CoMD + frame * at;
            rig.rotation = frame * aim;
            // The lens is held between 1 and 2400 mm.
            pathLens = Mathf.Clamp(lensAt, 1f, 2400f);
            far = at.magnitude;
        }

        /// <summary>
        /// The display name first, then the vessel name, then an empty string.
        /// </summary>
        private static string Named(Vessel ship) => ship.GetDisplayName() ?? ship.vesselName ?? "";

        private void LoadPath(Vessel ship)
        {
            pathShip = ship;
            pathShipName = ship.vesselName;
            pathFor = Named(ship);
            // The kept value is under a key made from the display name, so a path belongs to a
            // craft by name.
            path.Read(mod.Kept(CinePath.KeyFor(pathFor)));
            told = "";
        }

        private void SavePath()
        {
            // An empty path is kept as null.
            mod.Keep(CinePath.KeyFor(pathFor), path.Points.Count > 0 ? path.Write() : null);
        }

        private string PutPoint()
        {
            FlightCamera camera = FlightCamera.fetch;
            Vessel ship = FlightGlobals.ActiveVessel;
            if (!running || camera == null || ship == null || ship.mainBody == null)
                return "The camera has to be on, in flight, to set a path.";
            if (inside) return "Not from the cockpit: a path is for the camera outside the ship.";
            if (holding == Fly) return "Not while the path is being flown.";
            // Makes sure points are added to the flown ship's path.
            if (ship != pathShip || ship.vesselName != pathShipName) LoadPath(ship);
            if (path.Points.Count >= MostPoints)
                return "A path has " + MostPoints.ToString() + " points at most.";
            // The first point sets what kind of frame the whole path turns with.
            if (path.Points.Count == 0) path.Turns = CinePath.TurnOf(camera);
            Quaternion into = Quaternion.Inverse(CinePath.Frame(path.Turns, ship));
            Transform rig = camera.transform;
            // Kept in that frame, relative to the ship's centre of mass, with the lens the camera
            // has now.
            var point = new CinePath.Point
            {
                At = into * (rig.position - (Vector3)ship.CoMD),
                Aim = into * rig.rotation,
                Lens = lensNow
            };
            path.Points.Add(point);
            SavePath();
            Flash("POINT " + path.Points.Count.ToString() + " PUT");
            return "Point " + path.Points.Count.ToString() + " put, " + Metres(point.At.magnitude)
                + " from the ship, through " + lensNow.ToString("F0") + " mm.";
        }

        private string TakeLast()
        {
            if (holding == Fly || path.Points.Count == 0) return "";
            path.Points.RemoveAt(path.Points.Count - 1);
            SavePath();
            // After removing, count + 1 is the number of the point just taken away.
            Flash(path.Points.Count > 0 ? "POINT " + (path.Points.Count + 1).ToString() + " TAKEN AWAY" : "PATH CLEARED");
            return path.Points.Count <= 0 ? "The path is cleared."
                : "The last point is taken away: " + path.Points.Count.ToString() + " left.";
        }

        private string ClearPath()
        {
            if (holding == Fly) return "";
            path.Points.Clear();
            SavePath();
            Flash("PATH CLEARED");
            return "The path is cleared.";
        }

        private string PathSaid()
        {
            int count = path.Points.Count;
            string name = "\"" + pathFor + "\"";
            if (count == 0)
                return "No path for " + name + " yet. Put the camera where the shot is to begin (with the mouse, as ever) and put a point there; then where it is to go next, and so on, up to "
                    + MostPoints.ToString() + ". Each point keeps the camera's place, which way it looks and its lens. The path is kept for this craft, and goes along with it.";
            // The frame's kind is said by indexing TurnSaid with path.Turns, so each kind needs an
            // entry there.
            return "For " + name + ": " + count.ToString() + (count == 1 ? " point" : " points") + ", flown in "
                + span.Value.ToString("F0") + " s; " + CinePath.TurnSaid[(int)path.Turns]
                + ". Fly it with the button, as the camera move, or with the modifier key and G.";
        }

        private void Stop()
        {
            // Does nothing when not running, so OnDestroy may call it after the camera has already
            // stopped.
            if (!running) return;
            running = false;
            // In the cockpit the game's camera is not given back, and the flight angle is written
            // to the camera manager instead of set on the camera.
            bool wasInside = Inside();
            Release(FlightCamera.fetch, !wasInside);
            if (move != null) move.Value = Still;
            View(false);
            if (lens != null) lens.Off();
            lens = null;
            Flares.Off();
            gauge.Off();
            metered = float.NaN;
            Lock(false);
            FlightCamera camera = FlightCamera.fetch;
            if (camera != null)
            {
                // The least angle goes back first, so the angle restored is clamped to the game's
                // own range.
                camera.fovMin = leastBefore;
                if (wasInside && CameraManager.Instance != null)
                    CameraManager.Instance.existingFlightFoV = Mathf.Clamp(angleBefore, camera.fovMin, camera.fovMax);
                else
                    camera.SetFoV(Mathf.Clamp(angleBefore, camera.fovMin, camera.fovMax));
            }
            angleSet = -1f;
        }

        // How much of the screen's height the bars leave.
        private float Uncovered()
        {
            // The fraction of the screen's height between the bars: 1920 × 1080 with 2.39 : 1
            // gives 803/1080 ≈ 0.74.
            if (!hidden || bars.Value == 0) return 1f;
            return Mathf.Clamp01(Screen.width / BarShape[bars.Value] / Screen.height);
        }

        // ---- Drawing ----

        private void OnGUI()
        {
            // Drawn once per repaint, and only while running.
            if (!running || Event.current.type != EventType.Repaint) return;
            // A high depth, drawn under GUI with lower depth values.
            GUI.depth = 20;
            if (black == null)
            {
                black = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                black.SetPixel(0, 0, Color.white);
                black.Apply();
            }
            // The cut goes under the bars and the viewfinder.
            Fade();
            float top = 0f, bottom = Screen.height;
            if (hidden && bars.Value != 0)
            {
                float picture = Screen.width / BarShape[bars.Value];
                // Bars only when the picture is less tall than the screen: 1920 × 1080 at 2.39 : 1
                // has two bars of about 138 pixels.
                if (picture < Screen.height - 1f)
                {
                    float bar = 0.5f * (Screen.height - picture);
                    Fill(new Rect(0f, 0f, Screen.width, bar), Color.black);
                    Fill(new Rect(0f, Screen.height - bar, Screen.width, bar), Color.black);
                    top = bar;
                    bottom = Screen.height - bar;
                }
            }
            // In focus when within 3% of the wanted distance in dioptres.
            bool sharp = Mathf.Abs(1f / Mathf.Max(focusAt, 0.1f) - 1f / Mathf.Max(focusWanted, 0.1f))
                < 0.03f / Mathf.Max(focusAt, 0.1f);
            // Bodies.Draw may draw a camera body's own viewfinder; Finder draws only when it
            // returns false.
            if (viewing && !Bodies.Draw(top, bottom, lensNow, focusAt, sharp, Doing(false)))
                Finder(top, bottom);
        }

        // Copies the frame the camera draws, after everything, for a cut to start from.
        private bool Shoot(Camera near)
        {
            // Called from LateUpdate before the move changes. The command buffer copies what the
            // camera has drawn after everything it draws, so the copy holds the old move's last
            // frame.
            if (near == null) return false;
            // The copy always has the screen's size; it is made again when the screen changes.
            if (shot == null || shot.width != Screen.width || shot.height != Screen.height)
            {
                if (shot != null)
                {
                    shot.Release();
                    Destroy(shot);
                }
                // A floating-point format where the card supports it, otherwise RGB565.
                RenderTextureFormat format = SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB111110Float)
                    ? RenderTextureFormat.RGB111110Float : RenderTextureFormat.RGB565;
                shot = new RenderTexture(Screen.width, Screen.height, 0, format)
                {
                    name = "Cinema Camera: the last of a move"
                };
                // The old buffer blits into the texture just destroyed, so it comes off its camera
                // and is made again.
                if (shooting != null)
                {
                    Unshoot();
                    shooting.Release();
                    shooting = null;
                }
            }
            if (shooting == null)
            {
                shooting = new UnityEngine.Rendering.CommandBuffer { name = "Cinema Camera: the last of a move" };
                shooting.Blit(UnityEngine.Rendering.BuiltinRenderTextureType.CameraTarget, shot);
            }
            // Unshoot takes the buffer off again once the copy has been made or is no longer
            // wanted.
            near.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterEverything, shooting);
            shotBy = near;
            return true;
        }

        private void Unshoot()
        {
            // shotBy remembers which camera has the buffer, since it may not be the main camera
            // later.
            if (shotBy != null && shooting != null)
                shotBy.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterEverything, shooting);
            shotBy = null;
        }

        // The cut: the copy dissolving away, or down to black and up again.
        private void Fade()
        {
            if (fadeAge < 0f || shot == null) return;
            // The fraction done. At 0.8 s long, 0.2 s in gives 0.25.
            float done = fadeAge / Mathf.Max(cutTime.Value, 0.05f);
            if (done >= 1f)
            {
                fadeAge = -1f;
                return;
            }
            var screen = new Rect(0f, 0f, Screen.width, Screen.height);
            Color was = GUI.color;
            // A dissolve draws the copy over the live picture, fading with a smoothstep.
            if (cut.Value == 1)
            {
                GUI.color = new Color(1f, 1f, 1f, 1f - Mathf.SmoothStep(0f, 1f, done));
                GUI.DrawTexture(screen, shot);
            }
            else if (done < 0.5f)
            {
                // Through black, the first half draws the copy under rising black. At 0.25 done
                // the black is half drawn.
                GUI.color = Color.white;
                GUI.DrawTexture(screen, shot);
                Fill(screen, new Color(0f, 0f, 0f, Mathf.SmoothStep(0f, 1f, 2f * done)));
            }
            else
                Fill(screen, new Color(0f, 0f, 0f, Mathf.SmoothStep(0f, 1f, 2f * (1f - done))));
            // The second half lays the black, fading away, over the live picture.
            GUI.color = was;
        }

        private static void Fill(Rect where, Color colour)
        {
            // GUI.color is put back, so each fill leaves the next one's colour alone.
            Color was = GUI.color;
            GUI.color = colour;
            GUI.DrawTexture(where, black);
            GUI.color = was;
        }

        // Text with a shadow, from x (side -1), around it (0) or up to it (1). Returns its width.
        private static float Say(float x, float y, string text, float size, Color colour, int side = -1)
        {
            // The style is made once, bold on the skin's label, without wrapping or padding.
            if (words == null)
                words = new GUIStyle(GUI.skin.label)
                {
                    fontStyle = FontStyle.Bold,
                    wordWrap = false,
                    richText = false,
                    padding = new RectOffset(0, 0, 0, 0),
                    margin = new RectOffset(0, 0, 0, 0)
                };
            // The size is read anew for every call, at 8 or more.
            words.fontSize = Mathf.Max(8, Mathf.RoundToInt(size));
            var content = new GUIContent(text);
            Vector2 measure = words.CalcSize(content);
            // Side −1 starts at x, 0 centres on x, and 1 ends at x.
            var where = new Rect(side < 0 ? x : side == 0 ? x - 0.5f * measure.x : x - measure.x, y,
                measure.x + 2f, measure.y);
            Color was = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.75f * colour.a);
            words.normal.textColor = Color.white;
            // The shadow is drawn 1 px down and right, in black at three quarters of the colour's
            // alpha.
            GUI.Label(new Rect(where.x + 1f, where.y + 1f, where.width, where.height), content, words);
            GUI.color = colour;
            GUI.Label(where, content, words);
            GUI.color = was;
            return measure.x;
        }

        private static void Corner(float x, float y, float arm, float thick, int right, int down, Color colour)
        {
            // An L of two bars, arm long and thick wide, from (x, y). right and down say which way
            // each arm runs.
            Fill(new Rect(right > 0 ? x : x - arm, down > 0 ? y : y - thick, arm, thick), colour);
            Fill(new Rect(right > 0 ? x : x - thick, down > 0 ? y : y - arm, thick, arm), colour);
        }

        // One of the meter's arrows, with a shadow: 0 up, 1 left, 2 right.
        private static void Arrow(Rect where, int way, Color colour)
        {
            // Each way's texture is made once, 16 × 16.
            if (arrows == null) arrows = new Texture2D[3];
            if (arrows[way] == null)
            {
                var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
                for (int py = 0; py < 16; py++)
                {
                    for (int px = 0; px < 16; px++)
                    {
                        float u = (px + 0.5f) / 16f;
                        float v = (py + 0.5f) / 16f;
                        float inside;
                        switch (way)
                        {
                            // A triangle's inside, as a distance from its edges. Way 0 points up
                            // on screen, since texture rows run from the bottom.
                            case 0: inside = 0.5f * (1f - v) - Mathf.Abs(u - 0.5f); break;
                            case 1: inside = 0.5f * u - Mathf.Abs(v - 0.5f); break;
                            default: inside = 0.5f * (1f - u) - Mathf.Abs(v - 0.5f); break;
                        }
                        // Times 16 and plus 0.5 gives an edge about one texel soft.
                        texture.SetPixel(px, py, new Color(1f, 1f, 1f, Mathf.Clamp01(inside * 16f + 0.5f)));
                    }
                }
                texture.Apply();
                arrows[way] = texture;
            }
            Color was = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.6f * colour.a);
            GUI.DrawTexture(new Rect(where.x + 1f, where.y + 1f, where.width, where.height), arrows[way]);
            GUI.color = colour;
            GUI.DrawTexture(where, arrows[way]);
            GUI.color = was;
        }

        // The viewfinder: frame marks, thirds, the focus bracket, the recording light and
        // timecode, the battery, the settings, the meter and the flight.
        private void Finder(float top, float bottom)
        {
            float wide = Screen.width;
            float k = Screen.height / 720f;
            float thick = Mathf.Max(1f, Mathf.Round(2f * k));
            float thin = Mathf.Max(1f, Mathf.Round(k));
            float margin = 20f * k;
            // The frame sits inside the bars when they are drawn.
            var frame = new Rect(margin, top + margin, wide - 2f * margin, bottom - top - 2f * margin);
            float midX = 0.5f * wide;
            float midY = 0.5f * (top + bottom);
            float arm = 36f * k;
            Corner(frame.xMin, frame.yMin, arm, thick, 1, 1, Marks);
            Corner(frame.xMax, frame.yMin, arm, thick, -1, 1, Marks);
            Corner(frame.xMin, frame.yMax, arm, thick, 1, -1, Marks);
            Corner(frame.xMax, frame.yMax, arm, thick, -1, -1, Marks);
            // Choice 2 adds thirds inside the frame.
            if (finder.Value == 2)
            {
                for (int i = 1; i <= 2; i++)
                {
                    Fill(new Rect(frame.xMin + frame.width * i / 3f, frame.yMin, thin, frame.height), Faint);
                    Fill(new Rect(frame.xMin, frame.yMin + frame.height * i / 3f, frame.width, thin), Faint);
                }
            }

            // The same test as in OnGUI: green once within 3% in dioptres.
            bool sharp = Mathf.Abs(1f / Mathf.Max(focusAt, 0.1f) - 1f / Mathf.Max(focusWanted, 0.1f))
                < 0.03f / Mathf.Max(focusAt, 0.1f);
            Color bracket = sharp ? Sharp : Marks;
            float reach = 30f * k;
            float tick = 10f * k;
            Corner(midX - reach, midY - reach, tick, thick, 1, 1, bracket);
            Corner(midX + reach, midY - reach, tick, thick, -1, 1, bracket);
            Corner(midX - reach, midY + reach, tick, thick, 1, -1, bracket);
            Corner(midX + reach, midY + reach, tick, thick, -1, -1, bracket);
            // A small cross at the middle, under the bracket.
            Fill(new Rect(midX - 5f * k, midY - 0.5f * thin, 10f * k, thin), Marks);
            Fill(new Rect(midX - 0.5f * thin, midY - 5f * k, thin, 10f * k), Marks);

            float big = 17f * k;
            float small = 12.5f * k;
            float x = frame.xMin + 12f * k;
            float y = frame.yMin + 9f * k;
            Vessel ship = FlightGlobals.ActiveVessel;
            bool paused = FlightDriver.Pause;
            if (dot == null)
            {
                dot = new Texture2D(16, 16, TextureFormat.RGBA32, false);
                // A soft round dot of radius 7.5 texels, one texel of soft edge.
                for (int py = 0; py < 16; py++)
                    for (int px = 0; px < 16; px++)
                        dot.SetPixel(px, py, new Color(1f, 1f, 1f, Mathf.Clamp01(7.5f
                            - Mathf.Sqrt((px - 7.5f) * (px - 7.5f) + (py - 7.5f) * (py - 7.5f)))));
                dot.Apply();
            }
            // Blinks 0.8 s in every 1.2 s, and not while paused.
            if (!paused && Time.unscaledTime % 1.2f < 0.8f)
            {
                Color was = GUI.color;
                GUI.color = Red;
                GUI.DrawTexture(new Rect(x, y + 3f * k, 14f * k, 14f * k), dot);
                GUI.color = was;
            }
            x += 20f * k;
            // STBY replaces REC while paused.
            x += Say(x, y, paused ? "STBY" : "REC", big, paused ? Marks : Red) + 12f * k;
            double time = ship != null ? Math.Max(0d, ship.missionTime) : 0d;
            int seconds = (int)time;
            // Hours, minutes, seconds and frames of the mission time, at 24 frames a second:
            // 3725.5 s reads 01:02:05:12.
            Say(x, y, (seconds / 3600).ToString("00") + ":" + (seconds / 60 % 60).ToString("00") + ":"
                + (seconds % 60).ToString("00") + ":" + ((int)((time - seconds) * 24d)).ToString("00"), big, Marks);
            // The screen's size and the frame rate in use, centred.
            Say(midX, y + 2f * k, Screen.width.ToString() + " x " + Screen.height.ToString() + "    "
                + frames.ToString("F0") + " fps", small, Marks, 0);
            string doing = Doing(false);
            // Green while a notice from Flash shows, grey otherwise.
            if (doing.Length > 0)
                Say(midX, y + 21f * k, doing, small * 0.92f,
                    Time.unscaledTime < saidUntil ? Sharp : new Color(1f, 1f, 1f, 0.7f), 0);

            // The battery, read twice a second.
            if (Time.unscaledTime > chargeAt)
            {
                // Read at most twice a second, across the ship's connected parts.
                chargeAt = Time.unscaledTime + 0.5f;
                charge = -1f;
                if (ship != null)
                {
                    double amount, capacity;
                    ship.GetConnectedResourceTotals(PartResourceLibrary.ElectricityHashcode, out amount, out capacity, true);
                    if (capacity > 0d) charge = (float)(amount / capacity);
                }
            }
            if (charge >= 0f)
            {
                float cellWide = 34f * k;
                float cellHigh = 15f * k;
                float cellX = frame.xMax - 12f * k - cellWide;
                float cellY = y + 2f * k;
                // Red under 15%, amber under 35%.
                Color colour = charge < 0.15f ? Red : charge < 0.35f ? Amber : Marks;
                Fill(new Rect(cellX, cellY, cellWide, thin), colour);
                Fill(new Rect(cellX, cellY + cellHigh - thin, cellWide, thin), colour);
                Fill(new Rect(cellX, cellY, thin, cellHigh), colour);
                Fill(new Rect(cellX + cellWide - thin, cellY, thin, cellHigh), colour);
                // The cell's nub, on its right end.
                Fill(new Rect(cellX + cellWide, cellY + 4f * k, 3f * k, cellHigh - 8f * k), colour);
                // Filled in proportion to the charge, inside a 2-line inset.
                Fill(new Rect(cellX + 2f * thin, cellY + 2f * thin, (cellWide - 4f * thin) * Mathf.Clamp01(charge),
                    cellHigh - 4f * thin), colour);
                Say(cellX - 8f * k, y + 1f * k, (charge * 100f).ToString("F0") + "%", small, colour, 1);
            }

            // The same shutter angle as LateUpdate's, from the same smoothed frame rate.
            float shuttered = Mathf.Clamp(360f * frames / shutter.Value, 0f, 360f);
            string[] settings =
            {
                lensNow.ToString("F0") + " mm",
                "f/" + stop.Value.ToString("0.#"),
                "1/" + shutter.Value.ToString("F0"),
                "ISO " + speed.Value.ToString("F0"),
                (focus.Value == 2 ? "MF  " : focus.Value == 1 ? "AF centre  " : "AF ship  ") + Metres(focusAt)
            };
            float row = frame.yMax - 30f * k;
            // Five equal columns across the frame, 30 k in from each side.
            float each = (frame.width - 60f * k) / settings.Length;
            for (int i = 0; i < settings.Length; i++)
                Say(frame.xMin + 30f * k + each * (i + 0.5f), row, settings[i], big, i == 4 && sharp ? Sharp : Marks, 0);
            // The meter sits 13 k above the settings row, and the flight line moves up to make
            // room for it.
            if (meter.Value != 0) Gauge(midX, row - 13f * k, k, thin, small);
            // Height over the ground, surface speed, and the sensor's name from the setting.
            string flight = ship != null
                ? "HEIGHT " + Metres((float)Math.Max(0d, ship.radarAltitude)) + "     SPEED "
                    + ship.srfSpeed.ToString("F0") + " m/s     " + Sensors[sensor.Value].ToUpperInvariant()
                : "";
            Say(midX, row - (meter.Value != 0 ? 58f : 20f) * k, flight, small * 0.92f, new Color(1f, 1f, 1f, 0.7f), 0);
            if (lens == null)
            {
                // With no lens effect, a notice to the page; the key named depends on the
                // platform. The shutter notice is then not drawn.
                Say(midX, frame.yMin + 50f * k, "NO BLUR: SEE THE CAMERA'S PAGE ("
                    + (Application.platform == RuntimePlatform.OSXPlayer ? "OPTION" : "ALT") + "-K)", small, Amber, 0);
                return;
            }
            // At 359° or more the shutter is open all the frame, as the readout says too.
            if (shuttered >= 359f)
                Say(midX, frame.yMin + 50f * k, "SHUTTER OPEN ALL FRAME", small * 0.92f, new Color(1f, 1f, 1f, 0.55f), 0);
        }

        // The meter's scale, three stops each way, and its needle.
        private void Gauge(float midX, float line, float k, float thin, float small)
        {
            // 31 k a stop, three stops each way, with a tick every third of a stop: 19 ticks,
            // taller on whole stops.
            float perStop = 31f * k;
            float left = midX - 3f * perStop;
            float right = midX + 3f * perStop;
            for (int i = -9; i <= 9; i++)
            {
                bool whole = i % 3 == 0;
                float at = midX + i * perStop / 3f;
                float tall = (whole ? 8f : 4f) * k;
                Fill(new Rect(at - 0.5f * thin, line - tall, thin, tall), whole ? Marks : new Color(1f, 1f, 1f, 0.55f));
            }
            for (int i = -3; i <= 3; i++)
                Say(midX + i * perStop, line - 8f * k - 16f * k,
                    i == 0 ? "0" : i == -3 ? "-3" : i == 3 ? "+3" : Mathf.Abs(i).ToString(), small * 0.92f, Marks, 0);
            Say(left - 16f * k, line - 16f * k, meter.Value == 2 ? "SPOT" : "METER", small * 0.9f,
                new Color(1f, 1f, 1f, 0.6f), 1);
            // No needle before the meter has a reading.
            if (float.IsNaN(metered)) return;
            // Amber beyond two stops.
            Color colour = Mathf.Abs(metered) > 2f ? Amber : Marks;
            float size = 10f * k;
            // Beyond three stops, a blinking arrow at the scale's end on that side, lit 0.36 s of
            // every 0.6 s. Within range, an arrow under the scale at the reading.
            if (Mathf.Abs(metered) > 3f)
            {
                // Off the scale: a blinking arrow at its end.
                if (Time.unscaledTime % 0.6f < 0.36f)
                    Arrow(metered > 0f
                        ? new Rect(right + 4f * k, line - 6f * k - 0.5f * size, size, size)
                        : new Rect(left - 4f * k - size, line - 6f * k - 0.5f * size, size, size),
                        metered > 0f ? 2 : 1, colour);
            }
            else
                Arrow(new Rect(midX + metered * perStop - 0.5f * size, line + 2f * k, size, size * 0.8f), 0, colour);
            // The reading itself, signed, to the right of the scale.
            Say(right + 18f * k, line - 16f * k, Signed(metered), small, colour);
        }

        // The page's own part: the readout and the path's buttons.
        private void Panel()
        {
            GUILayout.Space(4f);
            // The readout, rebuilt by LateUpdate, drawn small in pale blue.
            if (!string.IsNullOrEmpty(readout))
                GUILayout.Label("<size=11><color=#b0d8ff>" + readout + "</color></size>", Keystone.Host.Rich);
            GUILayout.Space(6f);
            GUILayout.Label("<b>Path</b>", Keystone.Host.Rich);
            Vessel ship = FlightGlobals.ActiveVessel;
            // The path can only be set while running, with a ship.
            if (!running || ship == null)
            {
                GUILayout.Label("<size=11>Switch the camera on, in flight, to set a path for the craft being flown.</size>", Keystone.Host.Rich);
                return;
            }
            GUILayout.Label("<size=11>" + PathSaid() + "</size>", Keystone.Host.Rich);
            // GUI.enabled is saved first and restored after the buttons, so the page's other
            // controls are not greyed.
            bool enabled = GUI.enabled;
            GUILayout.BeginHorizontal();
            // A point can be put only outside, while the path is not flown, and while it is not
            // full.
            GUI.enabled = enabled && !inside && holding != Fly && path.Points.Count < MostPoints;
            if (GUILayout.Button("Put a point here", GUILayout.Width(150f))) told = PutPoint();
            GUI.enabled = enabled && !inside && (path.Points.Count > 0 || holding == Fly);
            // The one button flies the path or stops it, by setting the move; LateUpdate makes the
            // change.
            if (GUILayout.Button(holding == Fly ? "Stop" : "Fly it", GUILayout.Width(110f)))
                move.Value = holding == Fly ? Still : Fly;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            // Taking away and clearing need points and no path flown.
            GUI.enabled = enabled && holding != Fly && path.Points.Count > 0;
            if (GUILayout.Button("Take the last away", GUILayout.Width(150f))) told = TakeLast();
            if (GUILayout.Button("Clear", GUILayout.Width(110f))) told = ClearPath();
            GUI.enabled = enabled;
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            // The last message set by a path button or a refused move.
            if (!string.IsNullOrEmpty(told))
                GUILayout.Label("<size=11><color=#a0a0a0>" + told + "</color></size>", Keystone.Host.Rich);
        }
    }
}
