// A plain stand-in for the game's own assembly (Assembly-CSharp.dll cannot be had here): the add-on attribute, the
// scene's flags, the modifier key, the interface's events and the input locks, as the host sets and fires them.
using System;
using System.Collections.Generic;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class KSPAddon : Attribute
{
    public enum Startup { Instantly = -2, MainMenu = 2, Flight = 7 }
    public readonly Startup startup;
    public readonly bool once;

    public KSPAddon(Startup startup, bool once)
    {
        this.startup = startup;
        this.once = once;
    }
}

public static class HighLogic
{
    public static bool LoadedSceneIsFlight { get; set; }
}

public static class MapView
{
    public static bool MapIsEnabled { get; set; }
}

public static class FlightDriver
{
    public static bool Pause { get; set; }
}

public static class KSPUtil
{
    // The game's folder, with a slash at its end.
    public static string ApplicationRootPath { get; set; } = "";
}

public class KeyBinding
{
    public KeyCode primary;
    public bool GetKey() => Input.GetKey(primary);
}

public static class GameSettings
{
    public static KeyBinding MODIFIER_KEY = new KeyBinding { primary = KeyCode.LeftAlt };
}

public class EventVoid
{
    public delegate void OnEvent();
    readonly List<OnEvent> handlers = new List<OnEvent>();

    public void Add(OnEvent handler) => handlers.Add(handler);
    public void Remove(OnEvent handler) => handlers.Remove(handler);

    public void Fire()
    {
        foreach (var handler in handlers.ToArray()) handler();
    }
}

public static class GameEvents
{
    public static readonly EventVoid onHideUI = new EventVoid(), onShowUI = new EventVoid();
}

[Flags]
public enum ControlTypes : ulong
{
    SAS = 1UL << 7,
    GROUP_GEARS = 1UL << 21,
    CAMERAMODES = 1UL << 31,
}

// The locks on the game's own controls, kept by name.
public static class InputLockManager
{
    public static readonly Dictionary<string, ControlTypes> lockStack = new Dictionary<string, ControlTypes>();

    public static ControlTypes SetControlLock(ControlTypes locks, string lockID) => lockStack[lockID] = locks;
    public static void RemoveControlLock(string lockID) => lockStack.Remove(lockID);
}

public static class PartResourceLibrary
{
    public static readonly int ElectricityHashcode = 0x2a3c;
}

namespace KSP.UI
{
    // The game's interface: its canvas hidden and shown with the interface's events.
    public class UIMasterController : MonoBehaviour
    {
        public static UIMasterController Instance { get; private set; }
        public Canvas mainCanvas;

        void Awake()
        {
            Instance = this;
            mainCanvas = gameObject.AddComponent<Canvas>();
            GameEvents.onHideUI.Add(() => mainCanvas.enabled = false);
            GameEvents.onShowUI.Add(() => mainCanvas.enabled = true);
        }
    }
}
