using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using Keystone;

namespace CineCamera
{
    // The picture's look, drawn on the flight camera after its image effects: the picture as recorded through the chosen
    // log encoding, then the chosen LUT at its strength, the white balance's gains, the exposure tool (false colour or
    // zebras) and focus peaking. The draw is a command buffer kept last in the camera's list.
    [KSPAddon(KSPAddon.Startup.Flight, false)]
    public sealed class Luts: MonoBehaviour
    {
        // The recording choices: the picture as seen (Rec.709), or one of the cameras' log encodings. The order is the
        // choice's order.
        internal static Choice recorded, lutChoice;
        internal static Slider strength;
        static Toggle cameraOn;
        static readonly string[] curves = { "As seen (Rec.709)", "ARRI LogC3", "ARRI LogC4", "Sony S-Log3", "Panasonic V-Log",
            "Canon Log 3", "RED Log3G10", "Blackmagic Film Gen 5", "Fujifilm F-Log", "Canon Log 2", "Fujifilm F-Log2",
            "Nikon N-Log" };
        static string[] lutNames = { "None" };

        // The shader's properties.
        static readonly int idScene = Shader.PropertyToID("_GradeScene"),
            idMode = Shader.PropertyToID("_GradeMode"), idLut = Shader.PropertyToID("_GradeLut"),
            idBalance = Shader.PropertyToID("_GradeBalance"),
            idTool = Shader.PropertyToID("_GradeTool"), idPeak = Shader.PropertyToID("_GradePeak");
        static Shader shader;
        static string why = "";
        static bool tried;
        static Mesh sheet;
        const CameraEvent At = CameraEvent.AfterImageEffects;        // after the game's own image effects
        Material material;
        CommandBuffer pass;
        Camera on;
        Texture3D lut, blank;
        int buffersSeen = -1;
        string lutLoaded = "";
        int lutSize = 2;

        internal static string CurveName(int i)
        {
            return curves[Mathf.Clamp(i, 0, curves.Length - 1)];
        }
        internal static string Said = "";

        static string Folder
        {
            get { return KSPUtil.ApplicationRootPath + "GameData/CineCamera/PluginData/LUTs/"; }
        }

        // The recording, LUT and strength settings: found on the mod when they are already there, otherwise added to it
        // with the LUTs found in the folder.
        internal static void Setup()
        {
            // Without this mod, none of the settings are made and every setting keeps its default.
            Mod mod = Kit.Find("Cinema Camera");
            if (mod == null) return;
            foreach (Setting setting in mod.Settings)
            {
                // The type checks keep a setting of another kind that uses the same key from being
                // taken.
                if (setting.Key == "on" && setting as Toggle != null) cameraOn = setting as Toggle;
                if (setting.Key == "recorded" && setting as Choice != null) recorded = setting as Choice;
                if (setting.Key == "lut" && setting as Choice != null) lutChoice = setting as Choice;
                if (setting.Key == "lutStrength" && setting as Slider != null) strength = setting as Slider;
            }
            // When the settings already exist, the folder is not read again, and lutNames keeps
            // its earlier static list.
            if (recorded != null) return;
            List<string> names = new List<string> { "None" };
            try
            {
                if (Directory.Exists(Folder))
                {
                    List<string> files = new List<string>();
                    foreach (string file in Directory.GetFiles(Folder, "*.cube"))
                        files.Add(Path.GetFileNameWithoutExtension(file));
                    // Sorted with "None" kept first, so index 0 always means no LUT and each later
                    // index means one file in a fixed order.
                    files.Sort(StringComparer.OrdinalIgnoreCase);
                    names.AddRange(files);
                }
            }
            catch (Exception problem) { Kit.Log("Cinema Camera", "the LUTs' folder could not be read: " + problem.Message); }
            lutNames = names.ToArray();
            recorded = mod.Choice("recorded", "Recorded as", 0, curves, "How the camera records the picture, as its monitor shows it without a LUT: as seen, or one of the cameras' log encodings (each maker's published curve): the flat, wide-range picture a cinema camera sends out, for a LUT made for it to turn into a finished picture.");
            lutChoice = mod.Choice("lut", "LUT", 0, lutNames, "A look-up table laid over the picture as recorded (a .cube file): Cinema Camera's own (\"<camera's log> to Rec.709\" for each log setting above, and looks for the picture as seen), or any put in GameData/CineCamera/PluginData/LUTs, such as a camera maker's monitor LUTs. Read at the game's start.");
            strength = mod.Slider("lutStrength", "LUT strength", 1, 0, 1, "", 2, "How much of the LUT is laid on: 1 all of it, 0 none (the picture as recorded).");
        }

        void Awake()
        {
            Setup();
            Camera.onPreCull += BeforeCamera;
        }

        void OnDestroy()
        {
            Camera.onPreCull -= BeforeCamera;
            Off();
            if (pass != null) { pass.Release(); pass = null; }
            if (material != null) Destroy(material);
            if (lut != null) Destroy(lut);
            if (blank != null) Destroy(blank);
        }

        // The shader's own bundle for the game's graphics, loaded once from the mod's folder in GameData.
        static void Load()
        {
            // Set first, so a failed load is not tried again each frame; the picture then stays
            // undrawn and `why` says why.
            tried = true;
            // OpenGL Core loads grade.bundle; every other graphics device loads
            // grade-windows.bundle.
            string name = UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore ? "grade.bundle" : "grade-windows.bundle";
            string path = KSPUtil.ApplicationRootPath + "GameData/CineCamera/PluginData/" + name;
            try
            {
                if (!File.Exists(path)) { why = "its shader's file is not there (" + Path.GetFileName(path) + ")"; return; }
                AssetBundle bundle = AssetBundle.LoadFromFile(path);
                if (bundle == null) { why = "its shader's file could not be read"; return; }
                // When several shaders are supported, the last one found is kept.
                foreach (Shader found in bundle.LoadAllAssets<Shader>())
                    if (found != null && found.isSupported) shader = found;
                // False keeps the loaded shader alive after the bundle itself is let go.
                bundle.Unload(false);
                if (shader == null) why = "its shader does not run on this computer";
            }
            catch (Exception problem) { why = problem.Message; }
            // A big triangle that covers the screen.
            sheet = new Mesh();
            sheet.name = "Cinema Camera: grade sheet";
            // Corners at -1 and 3 make one triangle whose part inside -1 to 1 covers the whole
            // screen.
            sheet.vertices = new[] { new Vector3(-1, -1, 0), new Vector3(3, -1, 0), new Vector3(-1, 3, 0) };
            sheet.triangles = new[] { 0, 1, 2 };
            sheet.bounds = new Bounds(Vector3.zero, Vector3.one * 1000000);
            Kit.Log("Cinema Camera", "the picture's look: " + (shader != null ? "shader loaded" : "not drawn: " + why));
        }

        // No longer drawn on the camera.
        void Off()
        {
            if (on != null && pass != null) on.RemoveCommandBuffer(At, pass);
            on = null;
            buffersSeen = -1;
        }

        void BeforeCamera(Camera cam)
        {
            if (!Names.Is(cam, "Camera 00")) return;
            int log = recorded != null ? recorded.Value : 0, lutPick = lutChoice != null ? lutChoice.Value : 0;
            float level = strength != null ? strength.Value : 1;
            Vector4 balance = Bodies.Gains;
            int tool = Bodies.Tool;
            Vector4 peak = Bodies.Peak;
            // With no log, no LUT (or strength at most 0.001), white balance, exposure tool or
            // peaking off, the buffer comes off the camera and nothing is drawn.
            if (cameraOn == null || !cameraOn.Value || MapView.MapIsEnabled || (log <= 0 && (lutPick <= 0 || level <= 0.001f) && balance.w <= 0.5f && tool <= 0 && peak.w <= 0.5f))
            {
                if (on != null) Off();
                Said = cameraOn != null && cameraOn.Value ? "the picture as seen" : "off (the cinema camera is off)";
                return;
            }
            if (!tried) Load();
            if (shader == null) { Said = "not drawn: " + why; return; }
            if (material == null) { material = new Material(shader); material.name = "Cinema Camera: grade"; }
            if (pass == null) pass = new CommandBuffer { name = "Cinema Camera: the picture's look" };
            // A buffer left on another camera is taken off before this camera gets it.
            if (on != cam)
            {
                Off();
                cam.AddCommandBuffer(At, pass);
                on = cam;
            }
            // The last in the camera's list of buffers - a plugin added after this one may have taken the end - looked
            // after when the count of buffers changes.
            if (cam.commandBufferCount != buffersSeen)
            {
                CommandBuffer[] list = cam.GetCommandBuffers(At);
                if (list.Length == 0 || list[list.Length - 1] != pass)
                {
                    // Removing and adding again moves the pass to the end of the list.
                    cam.RemoveCommandBuffer(At, pass);
                    cam.AddCommandBuffer(At, pass);
                }
                buffersSeen = cam.commandBufferCount;
            }
            // The LUT's file, read when the setting is changed.
            string now = lutPick > 0 && lutPick < lutNames.Length ? lutNames[lutPick] : "";
            // The name is stored even when the read fails, so a bad file is read once, not every
            // frame.
            if (now != lutLoaded) { ReadLut(now); lutLoaded = now; }
            if (blank == null)
            {
                blank = new Texture3D(2, 2, 2, TextureFormat.RGBA32, false);
                blank.name = "Cinema Camera: no LUT";
                blank.Apply(false);
            }
            // The look: mode (the picture's recording, a LUT, the LUT's strength and size), the white balance's gains,
            // the exposure tool (4 zebras) and its level, and the focus peaking.
            bool reads = lut != null && lutPick > 0;
            // The mode vector is (log choice, 1 if a LUT is read, strength, the LUT's size or 2).
            material.SetVector(idMode, new Vector4(log, reads ? 1 : 0, level, reads ? lutSize : 2));
            material.SetTexture(idLut, reads ? lut : blank);
            material.SetVector(idBalance, balance);
            // z is a phase that repeats every 1.25 s: at 2 s, 1.6 mod 1 gives 0.6.
            material.SetVector(idTool, new Vector4(tool, Bodies.ZebraLevel, Time.unscaledTime * 0.8f % 1, 0));
            material.SetVector(idPeak, peak);
            pass.Clear();
            // -1 by -1 takes the camera's pixel size. The picture is copied out first, because the
            // draw reads it while writing over the same target.
            pass.GetTemporaryRT(idScene, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);
            pass.Blit(BuiltinRenderTextureType.CameraTarget, idScene);
            pass.SetRenderTarget(BuiltinRenderTextureType.CameraTarget);
            pass.DrawMesh(sheet, Matrix4x4.identity, material, 0, 0);
            pass.ReleaseTemporaryRT(idScene);
            // Clamped so a stored choice past the list's end still names a curve.
            Said = "recorded as " + curves[Mathf.Clamp(log, 0, curves.Length - 1)]
                + (reads ? "; LUT " + now + " (" + lutSize + " dots each way), " + Mathf.RoundToInt(100 * level) + "%"
                : lutPick > 0 ? "; LUT " + now + " could not be read" : "")
                + (balance.w > 0.5f ? "; white balance gains " + balance.x.ToString("0.000") + ", " + balance.y.ToString("0.000") + ", " + balance.z.ToString("0.000") : "")
                + (tool > 0 ? "; exposure tool " + (tool == 4 ? "zebras" : "false colour " + tool) : "")
                + (peak.w > 0.5f ? "; focus peaking" : "");
        }

        // A .cube file's size and values, fed to the picture as a three-dimensional texture.
        void ReadLut(string name)
        {
            if (lut != null) { Destroy(lut); lut = null; }
            if (string.IsNullOrEmpty(name)) return;
            string path = Folder + name + ".cube";
            try
            {
                int size = 0, row = 0;
                Color[] data = null;
                // The invariant culture reads "0.5" the same under every system locale.
                var invariant = System.Globalization.CultureInfo.InvariantCulture;
                Vector3 low = Vector3.zero, high = Vector3.one;
                foreach (string raw in File.ReadLines(path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line[0] == '#') continue;
                    // A null separator splits on any whitespace, and runs of it give no empty
                    // words.
                    string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    if (words[0] == "LUT_3D_SIZE") { size = int.Parse(words[1], invariant); data = new Color[size * size * size]; }
                    else if (words[0] == "DOMAIN_MIN" && words.Length >= 4)
                        low = new Vector3(float.Parse(words[1], invariant), float.Parse(words[2], invariant), float.Parse(words[3], invariant));
                    else if (words[0] == "DOMAIN_MAX" && words.Length >= 4)
                        high = new Vector3(float.Parse(words[1], invariant), float.Parse(words[2], invariant), float.Parse(words[3], invariant));
                    else if (words[0] == "LUT_3D_INPUT_RANGE" && words.Length >= 3)
                    {
                        float from = float.Parse(words[1], invariant), to = float.Parse(words[2], invariant);
                        low = new Vector3(from, from, from);
                        high = new Vector3(to, to, to);
                    }
                    else if (!char.IsLetter(words[0][0]) && data != null && row < data.Length && words.Length >= 3)
                        data[row++] = new Color(float.Parse(words[0], invariant), float.Parse(words[1], invariant), float.Parse(words[2], invariant), 1);
                }
                // A short or missing table leaves lut null, so the blank is bound and Said reports
                // that the file could not be read.
                if (data == null || size < 2 || row < data.Length)
                { Kit.Log("Cinema Camera", "the LUT " + name + " is not a 3D table it can read (" + row + " of " + (data != null ? data.Length : 0) + " rows)"); return; }
                // A stated input range is only logged, never applied.
                if (low != Vector3.zero || high != Vector3.one)
                    Kit.Log("Cinema Camera", "the LUT " + name + " has its own input range; read as 0 to 1");
                // Half floats keep values outside 0 to 1 and finer steps than 8 bits.
                lut = new Texture3D(size, size, size, TextureFormat.RGBAHalf, false);
                lut.name = "Cinema Camera: LUT " + name;
                // Clamp keeps samples at a cube edge from wrapping round to the opposite face.
                lut.wrapMode = TextureWrapMode.Clamp;
                lut.filterMode = FilterMode.Bilinear;
                lut.SetPixels(data);
                lut.Apply(false);
                // Set only after a successful read.
                lutSize = size;
            }
            catch (Exception problem)
            {
                Kit.Log("Cinema Camera", "the LUT " + name + " could not be read: " + problem.Message);
                lut = null;
            }
        }
    }

    // The exposure meter's readings, worked off the camera's own picture: at most every fifth of a second a copy of it is
    // taken after the image effects, shrunk by halves, and read back two frames later into the spot or centre-weighted
    // reading, the histogram, the waveform and the floor and clipped fractions.
    internal sealed class Meter
    {
        /// <summary>
        /// A weighted light of 0.18 reads 0; 0.36 reads +1 stop.
        /// </summary>
        const float Grey = 0.18f;       // 18 per cent's light, the middle of the exposure
        Camera on;
        CommandBuffer grab;
        RenderTexture small;
        Texture2D read;
        int wide, high, smallWide, smallHigh, askedAt = -1;
        float nextAsk, askedExposure, askedShare = 1, weighedShare = -1;
        bool weighedSpot;
        float[] weights;

        // Out of it: the reading in stops from middle grey and the exposure it was taken at, the spot or centre-weighted
        // choice, the floor and clipped fractions, the histogram's bins, the waveform's columns by levels and its size,
        // and the count of readings.
        public float Reading = float.NaN;
        public float ReadingExposure;
        public bool Spot;
        public float Floor, ClipRed, ClipGreen, ClipBlue;
        public readonly float[] Bins = new float[64];
        public const int Levels = 40;
        public int[] Wave = new int[0];
        public int WaveWide, WaveHigh;
        public int Reads;

        // Hooked to the camera (again when it changes size); the picture asked for at most every fifth of a second, the
        // copy filled once, and a request not read within 30 frames dropped.
        public void Use(Camera cam, float exposure, float share)
        {
            if (cam == null) { Off(); return; }
            if (cam != on || cam.pixelWidth != wide || cam.pixelHeight != high) Hook(cam);
            // While a request is waiting, the grab is cleared from the next frame on, so the copy
            // is made once. After 30 frames the request is given up.
            if (askedAt >= 0) { if (Time.frameCount > askedAt) grab.Clear(); if (Time.frameCount - askedAt > 30) askedAt = -1; return; }
            if (Time.unscaledTime < nextAsk) return;
            Fill();
            askedAt = Time.frameCount;
            askedExposure = exposure;
            // At least 5 per cent of the height is always measured.
            askedShare = Mathf.Clamp(share, 0.05f, 1f);
            nextAsk = Time.unscaledTime + 0.2f;
        }

        // The shrunken picture, read two frames after it was asked for, into the reading and the spread.
        public void Read()
        {
            // Waiting two frames gives the GPU time to fill the copy.
            if (askedAt < 0 || Time.frameCount < askedAt + 2 || small == null || read == null) return;
            // Cleared before reading, so a read that throws is not repeated.
            askedAt = -1;
            try
            {
                RenderTexture before = RenderTexture.active;
                RenderTexture.active = small;
                read.ReadPixels(new Rect(0, 0, smallWide, smallHigh), 0, 0, false);
                // The active target is put back for the game's own drawing.
                RenderTexture.active = before;
                Color[] dots = read.GetPixels();
                Weigh(dots);
                Spread(dots);
            }
            catch (Exception) {}
        }

        // A buffer on the camera after its image effects, and the small picture it is shrunk into: halved until it is
        // at most 96 by 54.
        void Hook(Camera cam)
        {
            Off();
            on = cam;
            wide = cam.pixelWidth;
            high = cam.pixelHeight;
            int w = Mathf.Max(1, wide / 2), h = Mathf.Max(1, high / 2);
            // For example, 1920x1080 gives 960x540, 480x270, 240x135, 120x67, then 60x33. Fill
            // must halve the same way to end at this size.
            while (w > 96 || h > 54) { w = Mathf.Max(1, w / 2); h = Mathf.Max(1, h / 2); }
            smallWide = w;
            smallHigh = h;
            small = new RenderTexture(w, h, 0, RenderTextureFormat.ARGBHalf);
            small.filterMode = FilterMode.Bilinear;
            small.name = "Cinema Camera: the meter's picture";
            small.Create();
            // The last argument marks the texture linear, so its values are not sRGB-converted.
            read = new Texture2D(w, h, TextureFormat.RGBAHalf, false, true);
            grab = new CommandBuffer { name = "Cinema Camera: the meter" };
            cam.AddCommandBuffer(CameraEvent.AfterImageEffects, grab);
            askedAt = -1;
            // NaN means no reading yet, after a camera change.
            Reading = float.NaN;
        }

        // The picture copied, then each step halves it (an average), into the small picture.
        void Fill()
        {
            grab.Clear();
            int whole = Shader.PropertyToID("_CineMeterWhole");
            grab.GetTemporaryRT(whole, wide, high, 0, FilterMode.Bilinear, RenderTextureFormat.ARGBHalf);
            // The camera's own target, the finished picture.
            grab.Blit(BuiltinRenderTextureType.CameraTarget, whole);
            // Same halving as in Hook: the steps above 96x54 go into temporaries, and the last
            // halving goes into small.
            int w = Mathf.Max(1, wide / 2), h = Mathf.Max(1, high / 2), n = 0, last = whole;
            RenderTargetIdentifier from = whole;
            while (w > 96 || h > 54)
            {
                // Each step gets its own temporary, so source and destination never match.
                int next = Shader.PropertyToID("_CineMeter" + n++);
                grab.GetTemporaryRT(next, w, h, 0, FilterMode.Bilinear, RenderTextureFormat.ARGBHalf);
                grab.Blit(from, next);
                if (last != -1) grab.ReleaseTemporaryRT(last);
                from = next; last = next;
                w = Mathf.Max(1, w / 2);
                h = Mathf.Max(1, h / 2);
            }
            grab.Blit(from, small);
            if (last != -1) grab.ReleaseTemporaryRT(last);
        }

        // The dots' weights: none outside the share of the picture's height; for the spot, the middle tenth each way;
        // otherwise weighted towards the middle. The middle dot alone when nothing else counts.
        void Weights()
        {
            int w = smallWide, h = smallHigh;
            if (weights == null || weights.Length != w * h) weights = new float[w * h];
            float aspect = (float)w / h;
            bool anyWeighed = false;
            for (int y = 0; y < h; ++y)
            for (int x = 0; x < w; ++x)
            {
                // u is scaled by the aspect, so the spot's tenth is square on screen. v runs from
                // -1 to 1 down the height.
                float u = ((x + 0.5f) / w * 2 - 1) * aspect, v = (y + 0.5f) / h * 2 - 1;
                float value;
                // Rows outside the share are centred on the middle and have no weight.
                if (Mathf.Abs(v) > askedShare) value = 0;
                else if (Spot) value = Mathf.Abs(u) <= 0.1f && Mathf.Abs(v) <= 0.1f ? 1 : 0;
                else
                {
                    float r2 = u * u + v * v;
                    // 1.15 at the centre, about 0.52 at r² = 0.3, and never below 0.15.
                    value = 0.15f + Mathf.Exp(-r2 / 0.3f);
                }
                weights[x + y * w] = value;
                if (value > 0) anyWeighed = true;
            }
            // With a small picture, no dot centre may fall inside the spot; the middle dot is then
            // used alone.
            if (!anyWeighed) weights[w / 2 + h / 2 * w] = 1;
            weighedSpot = Spot;
            weighedShare = askedShare;
        }

        static float[] light;                               // a value's light by a 2.2 gamma (a table of them)

        // The reading: the weighted average of the dots' light, in stops from middle grey.
        void Weigh(Color[] dots)
        {
            if (light == null)
            {
                // 1025 entries, so luma 1 (index 1024) is in range.
                light = new float[1025];
                for (int i = 0; i <= 1024; ++i) light[i] = Mathf.Pow(i / 1024f, 2.2f);
            }
            // Rebuilt when the size, the spot choice or the share changes.
            if (weights == null || weights.Length != dots.Length || weighedSpot != Spot || weighedShare != askedShare) Weights();
            double sum = 0, total = 0;
            for (int i = 0; i < dots.Length; ++i)
            {
                float weight = weights[i];
                if (weight <= 0) continue;
                Color dot = dots[i];
                float luma = 0.2126f * dot.r + 0.7152f * dot.g + 0.0722f * dot.b;
                if (float.IsNaN(luma)) continue;
                if (luma < 0) luma = 0;
                if (luma > 1) luma = 1;
                // Luma is taken as gamma-2.2 encoded: 0.5 gives about 0.218 of light, about +0.28
                // stop.
                sum += weight * light[(int)(luma * 1024)];
                total += weight;
            }
            // The 1e-5 floor keeps the log finite; a black picture reads about -14.1 stops.
            Reading = total > 0 ? Mathf.Log(Mathf.Max((float)(sum / total), 1e-5f) / Grey, 2) : float.NaN;
            // Paired with the exposure at the time of asking, not at reading.
            ReadingExposure = askedExposure;
        }

        // The histogram's bins, the waveform, the floor and the clipped fractions, over the rows inside the share.
        void Spread(Color[] dots)
        {
            Array.Clear(Bins, 0, Bins.Length);
            int w = smallWide, h = smallHigh, counted = 0, dark = 0, red = 0, green = 0, blue = 0, rows = 0;
            if (Wave.Length != w * Levels) Wave = new int[w * Levels];
            Array.Clear(Wave, 0, Wave.Length);
            for (int y = 0; y < h; ++y)
            {
                // The same row test as in Weights.
                if (Mathf.Abs((y + 0.5f) / h * 2 - 1) > askedShare) continue;
                ++rows;
                for (int x = 0; x < w; ++x)
                {
                    Color dot = dots[x + y * w];
                    float luma = 0.2126f * dot.r + 0.7152f * dot.g + 0.0722f * dot.b;
                    if (float.IsNaN(luma)) continue;
                    if (luma < 0) luma = 0;
                    // 64 bins, and luma 1 would index 64, so it is clamped to 63; luma 0.5 falls
                    // in bin 32.
                    Bins[Mathf.Min((int)(Mathf.Min(luma, 1) * Bins.Length), Bins.Length - 1)]++;
                    // Wave is laid out by level row, darkest first: index x + level × width.
                    Wave[x + Mathf.Min((int)(Mathf.Min(luma, 1) * Levels), Levels - 1) * w]++;
                    // Floor counts dots under 0.02 luma. Clipping is counted per channel at 0.98
                    // or more.
                    if (luma < 0.02f) ++dark;
                    if (dot.r >= 0.98f) ++red;
                    if (dot.g >= 0.98f) ++green;
                    if (dot.b >= 0.98f) ++blue;
                    ++counted;
                }
            }
            // Fractions of the dots counted; with none, everything reads 0.
            float scale = counted > 0 ? 1f / counted : 0;
            for (int i = 0; i < Bins.Length; ++i) Bins[i] *= scale;
            Floor = dark * scale;
            ClipRed = red * scale;
            ClipGreen = green * scale;
            ClipBlue = blue * scale;
            WaveWide = w;
            // Rows inside the share: each Wave column adds up to at most this.
            WaveHigh = rows;
            ++Reads;
        }

        // Unhooked from the camera, its buffer and pictures freed.
        public void Off()
        {
            // Returns at once when nothing is hooked; Reading then keeps its value.
            if (on == null && grab == null && small == null) return;
            if (on != null && grab != null) on.RemoveCommandBuffer(CameraEvent.AfterImageEffects, grab);
            if (grab != null) grab.Release();
            // The texture is released on the GPU, then the object is destroyed.
            if (small != null) { small.Release(); UnityEngine.Object.Destroy(small); }
            if (read != null) UnityEngine.Object.Destroy(read);
            on = null; grab = null; small = null; read = null; askedAt = -1; Reading = float.NaN;
        }
    }
}
