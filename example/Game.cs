// The host's game: the part the game plays and no more. It loads Keystone.dll and CineCamera.dll, makes their
// [KSPAddon] classes at their scenes (at the start, at the main menu, in flight), builds the flight scene, runs its
// frames through the engine's loop, and does what each command asks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using KSP.UI;
using UnityEngine;

namespace Host
{
    sealed partial class Game
    {
        static readonly CultureInfo Plain = CultureInfo.InvariantCulture;
        const float Frame = 1f / 60f;

        readonly TextWriter output;
        readonly List<KeyValuePair<Type, KSPAddon>> addons = new List<KeyValuePair<Type, KSPAddon>>();
        readonly HashSet<Type> made = new HashSet<Type>();

        CelestialBody sun, home;
        Vessel ship;
        FlightCamera flight;
        Camera cockpit;
        Part engine, lamp;

        public Game(string root, TextWriter output)
        {
            this.output = output;
            KSPUtil.ApplicationRootPath = root.TrimEnd('/', '\\') + "/";
            foreach (var name in new[] { "Keystone", "CineCamera" })
                foreach (var type in Assembly.Load(name).GetTypes())
                {
                    var addon = type.GetCustomAttribute<KSPAddon>();
                    if (addon != null) addons.Add(new KeyValuePair<Type, KSPAddon>(type, addon));
                }
            var ui = new GameObject("UIMaster");
            ui.AddComponent<UIMasterController>();
            UnityEngine.Object.DontDestroyOnLoad(ui);
            Make(KSPAddon.Startup.Instantly);
            Loop.Frame(Frame);
            Loop.Unload();
            Make(KSPAddon.Startup.MainMenu);
            Loop.Frame(Frame);
            Flight();
        }

        // The add-ons of a scene, as the game makes them; those made once, only once.
        void Make(KSPAddon.Startup scene)
        {
            foreach (var addon in addons.Where(a => a.Value.startup == scene))
            {
                if (addon.Value.once && !made.Add(addon.Key)) continue;
                new GameObject(addon.Key.Name).AddComponent(addon.Key);
            }
        }

        // A new flight scene: the sun, the home world and its launch pad, the ship on the pad, a second craft a
        // kilometre off, the flight camera 30 m off with a mid-grey picture, and the cockpit with its wall.
        void Flight()
        {
            Loop.Unload();
            HighLogic.LoadedSceneIsFlight = true;
            FlightDriver.Pause = false;
            MapView.MapIsEnabled = false;
            home = Body("Home", new Vector3d(0, -600000, 0), 600000, 3.5316e12);
            home.atmosphere = home.ocean = home.isHomeWorld = true;
            home.atmosphereDepth = 70000;
            // Its axis along z, and its nought meridian up through the pad.
            home.transform.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
            // The sun below the pad's horizon: it is night there.
            sun = Body("Sun", new Vector3d(0.3, -0.8, 0.5).normalized * 13.6e9, 261600000, 1.1723e18);
            Planetarium.fetch = new Planetarium { Sun = sun };
            FlightGlobals.fetch = new FlightGlobals();
            FlightGlobals.currentMainBody = home;
            FlightGlobals.VesselsLoaded.Clear();
            PSystemSetup.Instance = new PSystemSetup
            {
                SpaceCenterFacilityLaunchSites = new[]
                {
                    new PSystemSetup.SpaceCenterFacility
                    {
                        name = "LaunchPad", hostBody = home,
                        spawnPoints = new[] { new PSystemSetup.SpaceCenterFacility.SpawnPoint { name = "LaunchPad" } }
                    }
                }
            };

            ship = Craft("Test Ship", home.GetWorldSurfacePosition(0, 0, 5), Vessel.Situations.PRELAUNCH);
            ship.charge = ship.chargeCapacity = 50;
            Part("command pod", ship, new Vector3(0, 0, 0), 2f);
            Part("tank", ship, new Vector3(0, -2, 0), 2f);
            engine = Part("engine", ship, new Vector3(0, -4, 0), 2f);
            Module<ModuleEngines>(engine);
            lamp = Part("lamp", ship, new Vector3(0, 1.2f, 0), 0.4f);
            var light = new GameObject("spot light");
            light.transform.parent = lamp.transform;
            light.transform.localPosition = Vector3.zero;
            light.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
            var spot = light.AddComponent<Light>();
            spot.type = LightType.Spot;
            spot.spotAngle = 60f;
            Module<ModuleLight>(lamp).lights.Add(spot);
            // A kilometre east.
            var other = Craft("Second Craft", home.GetWorldSurfacePosition(0, 1000 / (600000 * Math.PI / 180), 1), Vessel.Situations.LANDED);
            Part("probe core", other, Vector3.zero, 1f);
            FlightGlobals.ActiveVessel = ship;

            new GameObject("CameraManager").AddComponent<CameraManager>();
            var rig = new GameObject("FlightCamera");
            flight = rig.AddComponent<FlightCamera>();
            var near = Lens(rig, "Camera 00", 0.21f, 750000f);
            flight.mainCamera = near;
            flight.cameras = new[] { near, Lens(rig, "Camera 01", 0.21f, 750000f) };
            Picture(0.5f, false);

            // The cockpit, in a space of its own: its camera looking at a wall 0.8 m ahead.
            var space = new GameObject("InternalSpace");
            space.AddComponent<InternalSpace>();
            space.transform.position = new Vector3(0, 20000, 0);
            var eye = new GameObject("InternalCamera");
            eye.transform.parent = space.transform;
            eye.transform.localPosition = Vector3.zero;
            cockpit = eye.AddComponent<Camera>();
            cockpit.fieldOfView = 70f;
            cockpit.enabled = false;
            eye.AddComponent<InternalCamera>();
            var wall = new GameObject("cabin wall") { layer = 16 };
            wall.transform.parent = space.transform;
            wall.transform.localPosition = new Vector3(0, 0, 0.8f);
            wall.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                name = "cabin wall",
                vertices = new[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(-1, 1, 0), new Vector3(1, 1, 0) },
                triangles = new[] { 0, 2, 1, 1, 2, 3 }
            };
            wall.AddComponent<MeshRenderer>();

            Make(KSPAddon.Startup.Flight);
        }

        CelestialBody Body(string name, Vector3d at, double radius, double mu)
        {
            var body = new GameObject(name).AddComponent<CelestialBody>();
            body.bodyName = name;
            body.position = at;
            body.transform.position = (Vector3)at;
            body.Radius = radius;
            body.gravParameter = mu;
            return body;
        }

        Vessel Craft(string name, Vector3d at, Vessel.Situations situation)
        {
            var root = new GameObject(name);
            root.transform.position = (Vector3)at;
            root.transform.rotation = Quaternion.LookRotation(Vector3.forward, (Vector3)(at - home.position).normalized);
            var craft = root.AddComponent<Vessel>();
            craft.vesselName = name;
            craft.mainBody = home;
            craft.situation = situation;
            FlightGlobals.VesselsLoaded.Add(craft);
            return craft;
        }

        // A part in the craft's column, a box of the given size with a collider and a rigidbody.
        static Part Part(string title, Vessel craft, Vector3 at, float size)
        {
            var o = at == Vector3.zero ? craft.gameObject : new GameObject(title);
            if (o != craft.gameObject)
            {
                o.transform.parent = craft.transform;
                o.transform.localPosition = at;
                o.transform.localRotation = Quaternion.identity;
            }
            var part = o.AddComponent<Part>();
            part.vessel = craft;
            part.partInfo = new AvailablePart { title = title };
            o.AddComponent<BoxCollider>().size = Vector3.one * size;
            o.AddComponent<Rigidbody>();
            craft.parts.Add(part);
            return part;
        }

        static T Module<T>(Part part) where T : PartModule
        {
            var module = part.gameObject.AddComponent<T>();
            module.part = part;
            part.Modules.Add(module);
            return module;
        }

        static Camera Lens(GameObject rig, string name, float near, float far)
        {
            var o = new GameObject(name);
            o.transform.parent = rig.transform;
            o.transform.localPosition = Vector3.zero;
            o.transform.localRotation = Quaternion.identity;
            var camera = o.AddComponent<Camera>();
            camera.nearClipPlane = near;
            camera.farClipPlane = far;
            return camera;
        }

        // The flight cameras' picture: a flat grey, or dark to light across.
        void Picture(float level, bool ramp)
        {
            foreach (var camera in flight.cameras)
            {
                int w = camera.pixelWidth, h = camera.pixelHeight;
                var dots = new Color[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                    {
                        float l = ramp ? (x + 0.5f) / w : level;
                        dots[y * w + x] = new Color(l, l, l, 1);
                    }
                camera.picture = dots;
            }
        }

        // A frame: the craft move at their velocity, mission and universal time go on, then the engine's loop runs.
        void Step(int count)
        {
            for (int i = 0; i < count; i++)
            {
                float dt = Time.captureFramerate > 0 ? 1f / Time.captureFramerate : Frame;
                if (!FlightDriver.Pause)
                {
                    Planetarium.UT += dt;
                    foreach (var craft in FlightGlobals.VesselsLoaded.Where(v => v != null))
                    {
                        craft.transform.position += (Vector3)(craft.srf_velocity * dt);
                        craft.missionTime += dt;
                        craft.orbit.UpdateFromStateVectors((craft.CoMD - home.position).xzy, craft.srf_velocity.xzy, home, Planetarium.UT);
                    }
                }
                Loop.Frame(dt);
            }
        }
    }
}
