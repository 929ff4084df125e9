// A stand-in for the Unity engine's player loop (UnityEngine.dll cannot be had here): behaviours woken and run each
// frame as the engine runs them, the time, the keys held, the screen and the machine; Loop is what the host drives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // The engine's loop, as the host runs it a frame at a time: Awake on AddComponent, Start before the first Update,
    // then Update, LateUpdate, each enabled camera's pre-cull and command buffers, and OnGUI for Layout, a queued
    // turn of the wheel, a queued click and Repaint; OnDestroy on Destroy.
    public static class Loop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // The keys held this frame, and those pressed on it.
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>();
        // What the last Repaint drew, in order, and the meshes handed to Graphics.DrawMesh this frame.
        public static readonly List<Drawn> Shown = new List<Drawn>();
        public static readonly List<KeyValuePair<Mesh, Material>> MeshesDrawn = new List<KeyValuePair<Mesh, Material>>();
        static Vector2? click;
        static Vector2 wheelAt;
        static float notches;

        public static void Click(Vector2 at) => click = at;
        public static void Wheel(Vector2 at, float by) { wheelAt = at; notches = by; }

        internal static void Added(MonoBehaviour b)
        {
            behaviours.Add(b);
            Call(b, "Awake");
        }

        internal static void Removed(MonoBehaviour b)
        {
            behaviours.Remove(b);
            Call(b, "OnDestroy");
        }

        static void Call(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null) return;
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e)
            {
                var inner = e.InnerException ?? e;
                Console.WriteLine("Exception in " + b.GetType().Name + "." + message + ": " + inner.GetType().Name + ": " + inner.Message
                    + "\n" + string.Join("\n", (inner.StackTrace ?? "").Split('\n').Take(4)));
            }
        }

        static void Each(string message, Func<MonoBehaviour, bool> first = null)
        {
            foreach (var b in behaviours.ToArray())
            {
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                if (first != null && !first(b)) continue;
                Call(b, message);
            }
        }

        // Runs one frame of the given length.
        public static void Frame(float seconds)
        {
            Time.Step(seconds);
            MeshesDrawn.Clear();
            Each("Start", b => { if (b.started) return false; b.started = true; return true; });
            Each("Update");
            Each("LateUpdate");
            foreach (var camera in Camera.all.ToArray())
            {
                if (camera.destroyed || !camera.isActiveAndEnabled) continue;
                Camera.onPreCull?.Invoke(camera);
                camera.Draw();
            }
            var events = new List<EventType> { EventType.Layout };
            if (notches != 0) events.Add(EventType.ScrollWheel);
            if (click.HasValue) events.Add(EventType.MouseDown);
            events.Add(EventType.Repaint);
            foreach (var type in events)
            {
                bool wheel = type == EventType.ScrollWheel;
                Event.current = new Event { type = type, mousePosition = wheel ? wheelAt : click ?? default, delta = wheel ? new Vector2(0, notches) : default };
                if (type == EventType.Repaint) Shown.Clear();
                GUILayout.Reset();
                GUI.color = Color.white;
                GUI.enabled = true;
                Each("OnGUI");
            }
            click = null;
            notches = 0;
            Down.Clear();
        }

        // The scene is left: everything not kept through a load is destroyed.
        public static void Unload()
        {
            foreach (var g in GameObject.all.ToArray())
                if (!g.kept && g.transform.parent == null) Object.Destroy(g);
        }
    }

    // One thing a Repaint drew: a text, a button or a texture, where, in what colour and size.
    public sealed class Drawn
    {
        public string Text;
        public Texture Texture;
        public Rect Where;
        public Color Colour;
        public int Size;
        public bool Button, Greyed;
    }

    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int captureFramerate { get; set; }

        internal static void Step(float seconds)
        {
            if (captureFramerate > 0) seconds = 1f / captureFramerate;
            frameCount++;
            deltaTime = unscaledDeltaTime = seconds;
            time += seconds;
            unscaledTime += seconds;
        }
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => Loop.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Loop.Down.Contains(key);
    }

    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        PageUp = 280, PageDown = 281,
        LeftAlt = 308,
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public static class Application
    {
        public static bool isFocused => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.OpenGLCore;
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
    }
}
