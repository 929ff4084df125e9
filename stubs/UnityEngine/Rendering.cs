// A stand-in for the Unity engine's cameras and pictures (UnityEngine.dll cannot be had here). There is no
// renderer: a camera holds the picture the host gives it, command buffers run their copies on it when their camera
// draws, textures hold pixels and materials keep what is set on them; meshes drawn are kept as handed over.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, RGBAHalf = 17 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, RGB565 = 4, ARGBHalf = 2, RGB111110Float = 22 }
    public enum MotionVectorGenerationMode { ForceNoMotion }

    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        public delegate void CameraCallback(Camera camera);
        public static CameraCallback onPreCull;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;
        // What a renderer would have drawn, pixelWidth by pixelHeight, bottom row first: the host's to set.
        public Color[] picture;

        readonly SortedDictionary<CameraEvent, List<CommandBuffer>> buffers = new SortedDictionary<CameraEvent, List<CommandBuffer>>();

        public Camera() { all.Add(this); }

        internal override void Destroyed()
        {
            base.Destroyed();
            all.Remove(this);
        }

        public void AddCommandBuffer(CameraEvent when, CommandBuffer buffer)
        {
            if (!buffers.TryGetValue(when, out var list)) buffers[when] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent when, CommandBuffer buffer)
        {
            if (buffers.TryGetValue(when, out var list)) list.Remove(buffer);
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent when)
            => buffers.TryGetValue(when, out var list) ? list.ToArray() : new CommandBuffer[0];

        public int commandBufferCount => buffers.Values.Sum(l => l.Count);

        // Each event's buffers, in the order the events come in a frame.
        public IEnumerable<KeyValuePair<CameraEvent, CommandBuffer>> CommandBuffers
            => buffers.SelectMany(p => p.Value.Select(b => new KeyValuePair<CameraEvent, CommandBuffer>(p.Key, b)));

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float tan = Mathf.Tan(0.5f * fieldOfView * Mathf.Deg2Rad);
            float z = Mathf.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(0.5f + local.x / (2f * z * tan * aspect), 0.5f + local.y / (2f * z * tan), local.z);
        }

        internal Pixels Target()
        {
            int w = pixelWidth, h = pixelHeight;
            if (picture == null || picture.Length != w * h) picture = new Color[w * h];
            return new Pixels(w, h, picture);
        }

        internal void Draw()
        {
            foreach (var b in CommandBuffers.ToArray()) b.Value.Run(this);
        }
    }

    // A picture's pixels, bottom row first.
    internal sealed class Pixels
    {
        public readonly int Wide, High;
        public readonly Color[] Dots;
        public Pixels(int wide, int high, Color[] dots = null) { Wide = wide; High = high; Dots = dots ?? new Color[wide * high]; }

        // Resampled into another, each pixel the average of those it covers.
        public void Into(Pixels to)
        {
            if (to.Wide == Wide && to.High == High) { Array.Copy(Dots, to.Dots, Dots.Length); return; }
            for (int y = 0; y < to.High; y++)
            {
                int y0 = y * High / to.High, y1 = Math.Max(y0 + 1, (y + 1) * High / to.High);
                for (int x = 0; x < to.Wide; x++)
                {
                    int x0 = x * Wide / to.Wide, x1 = Math.Max(x0 + 1, (x + 1) * Wide / to.Wide);
                    float r = 0, g = 0, b = 0, a = 0;
                    for (int j = y0; j < y1; j++)
                        for (int i = x0; i < x1; i++)
                        {
                            Color c = Dots[j * Wide + i];
                            r += c.r; g += c.g; b += c.b; a += c.a;
                        }
                    float n = (y1 - y0) * (x1 - x0);
                    to.Dots[y * to.Wide + x] = new Color(r / n, g / n, b / n, a / n);
                }
            }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
        internal Pixels pixels;

        internal Pixels Dots() => pixels ?? (pixels = new Pixels(width, height));
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.format = format;
        }

        public bool Create() { Dots(); return true; }
        public void Release() => pixels = null;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
        /// <summary>
        /// The format, mip chain and linear arguments are ignored in this stub. Unity keeps the
        /// texture's format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        public void SetPixel(int x, int y, Color c) => Dots().Dots[y * width + x] = c;
        public void SetPixels(Color[] colors) => Array.Copy(colors, Dots().Dots, Math.Min(colors.Length, width * height));
        public void SetPixels32(Color32[] colors) => SetPixels(colors.Select(c => (Color)c).ToArray());
        public Color[] GetPixels() => (Color[])Dots().Dots.Clone();
        /// <summary>
        /// These do nothing here. In Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Copies a part of the active render texture in.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var from = RenderTexture.active?.Dots();
            if (from == null) return;
            var to = Dots();
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < from.Wide && sy < from.High && dx < to.Wide && dy < to.High)
                        to.Dots[dy * to.Wide + dx] = from.Dots[sy * from.Wide + sx];
                }
        }
    }

    public class Texture3D : Texture
    {
        public int depth { get; }
        public Color[] Colors { get; private set; }

        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            Colors = new Color[width * height * depth];
        }

        public void SetPixels(Color[] colors) => Colors = (Color[])colors.Clone();
        public void Apply(bool updateMipmaps) { }
    }

    public class Shader : Object
    {
        static readonly List<string> names = new List<string>();
        internal string[] properties = new string[0];

        /// <summary>
        /// This is fixed to true in the stub. In Unity it depends on the graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            int id = names.IndexOf(name);
            if (id < 0) { id = names.Count; names.Add(name); }
            return id;
        }

        internal static string NameOf(int id) => id >= 0 && id < names.Count ? names[id] : "#" + id;

        // The engine's built-in shaders.
        public static Shader Find(string name)
            => name == "Legacy Shaders/Particles/Additive" ? new Shader { name = name, properties = new[] { "_MainTex", "_TintColor" } } : null;
    }

    public class Material : Object
    {
        public Shader shader { get; }
        public int renderQueue { get; set; } = 2000;
        public readonly Dictionary<string, Vector4> Vectors = new Dictionary<string, Vector4>();
        public readonly Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { this.shader = shader; }

        public Texture mainTexture
        {
            get => Textures.TryGetValue("_MainTex", out var t) ? t : null;
            set => Textures["_MainTex"] = value;
        }

        public void SetVector(int id, Vector4 value) => Vectors[Shader.NameOf(id)] = value;
        public void SetTexture(int id, Texture value) => Textures[Shader.NameOf(id)] = value;
        public void SetColor(string name, Color value) => Vectors[name] = value;
        /// <summary>
        /// Values set on the material also count here, so a property unknown to the shader can
        /// report true. Unity asks only the material's shader.
        /// </summary>
        public bool HasProperty(string name) => shader != null && shader.properties.Contains(name) || Vectors.ContainsKey(name) || Textures.ContainsKey(name);
    }

    public class Mesh : Object
    {
        Vector3[] points = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }
        public bool isReadable => true;

        public Vector3[] vertices
        {
            get => (Vector3[])points.Clone();
            set
            {
                points = (Vector3[])value.Clone();
                if (points.Length == 0) return;
                Vector3 lo = points[0], hi = points[0];
                foreach (var p in points)
                {
                    lo = new Vector3(Mathf.Min(lo.x, p.x), Mathf.Min(lo.y, p.y), Mathf.Min(lo.z, p.z));
                    hi = new Vector3(Mathf.Max(hi.x, p.x), Mathf.Max(hi.y, p.y), Mathf.Max(hi.z, p.z));
                }
                bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }

        public void MarkDynamic() { }
        public void Clear() { points = new Vector3[0]; triangles = new int[0]; colors = new Color[0]; uv = new Vector2[0]; }
        public void SetVertices(List<Vector3> v) => points = v.ToArray();
        public void SetUVs(int channel, List<Vector2> v) => uv = v.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();
        /// <summary>
        /// The submesh index is ignored in this stub, so there is one list of triangles. Unity
        /// keeps triangles separately per submesh.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; }

        // Its mesh's box, through its transform.
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return Bounds.Around(mesh.bounds.min, mesh.bounds.max, transform.TransformPoint);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MaterialPropertyBlock { }

    public static class Graphics
    {
        /// <summary>
        /// Nothing is rendered here. The mesh and material are only recorded in Loop.MeshesDrawn,
        /// and the matrix, layer, camera and other arguments are dropped.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex,
            MaterialPropertyBlock properties, bool castShadows, bool receiveShadows)
            => Loop.MeshesDrawn.Add(new KeyValuePair<Mesh, Material>(mesh, material));
    }

    // The bundles here are blank placeholders: a bundle that is there holds one supported shader named after it.
    public class AssetBundle : Object
    {
        Shader shader;

        public static AssetBundle LoadFromFile(string path)
            => File.Exists(path) ? new AssetBundle { shader = new Shader { name = Path.GetFileNameWithoutExtension(path) } } : null;

        public T[] LoadAllAssets<T>() where T : Object => shader is T found ? new[] { found } : new T[0];
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightType type { get; set; } = LightType.Point;
        public float spotAngle { get; set; } = 30f;
    }

    public enum LightType { Spot = 0, Point = 2 }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { AfterForwardAlpha = 17, AfterImageEffects = 19, AfterEverything = 20 }
    public enum BuiltinRenderTextureType { CameraTarget = 2 }
    public enum GraphicsDeviceType { OpenGLCore = 17 }
    public enum ShadowCastingMode { Off }
    public enum LightProbeUsage { Off }
    public enum ReflectionProbeUsage { Off }

    public struct RenderTargetIdentifier
    {
        internal bool camera;
        internal int id;
        internal Texture texture;

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier { camera = true };
        public static implicit operator RenderTargetIdentifier(int id) => new RenderTargetIdentifier { id = id };
        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier { texture = texture };

        public override string ToString() => camera ? "the camera's picture" : texture != null ? "\"" + texture.name + "\"" : "temporary " + Shader.NameOf(id);
    }

    // One recorded command: said in words, with the mesh and material of a draw.
    public sealed class Command
    {
        public string Said;
        public Mesh Mesh;
        public Material Material;
        internal Action<Run> Do;
    }

    // One run of a buffer for a camera: its temporaries, and where it draws.
    internal sealed class Run
    {
        public Camera Camera;
        public readonly Dictionary<int, Pixels> Temporaries = new Dictionary<int, Pixels>();

        public Pixels Of(RenderTargetIdentifier at)
        {
            if (at.camera) return Camera.Target();
            if (at.texture != null) return at.texture.Dots();
            return Temporaries.TryGetValue(at.id, out var p) ? p : null;
        }
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";
        readonly List<Command> commands = new List<Command>();
        public IReadOnlyList<Command> Commands => commands;

        void Add(string said, Action<Run> run, Mesh mesh = null, Material material = null)
            => commands.Add(new Command { Said = said, Do = run, Mesh = mesh, Material = material });

        public void Clear() => commands.Clear();
        public void Release() => commands.Clear();

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format)
            => Add("GetTemporaryRT " + Shader.NameOf(nameID) + " " + (width < 0 ? "camera's size" : width + "x" + height),
                r => r.Temporaries[nameID] = new Pixels(width < 0 ? r.Camera.pixelWidth : width, height < 0 ? r.Camera.pixelHeight : height));

        public void ReleaseTemporaryRT(int nameID) => Add("ReleaseTemporaryRT " + Shader.NameOf(nameID), r => r.Temporaries.Remove(nameID));

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
            => Add("Blit " + source + " to " + dest, r => { var from = r.Of(source); var to = r.Of(dest); if (from != null && to != null) from.Into(to); });

        /// <summary>
        /// When the buffer runs, this and DrawMesh below do nothing to any picture; only Blit moves
        /// pixels. In Unity they set the render target and draw the mesh into it.
        /// </summary>
        public void SetRenderTarget(RenderTargetIdentifier target) => Add("SetRenderTarget " + target, r => { });

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass)
            => Add("DrawMesh \"" + mesh?.name + "\" with \"" + material?.name + "\" pass " + shaderPass, r => { }, mesh, material);

        internal void Run(Camera camera)
        {
            var run = new Run { Camera = camera };
            foreach (var c in commands.ToArray()) c.Do(run);
        }
    }
}
