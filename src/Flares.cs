using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace CineCamera
{
	/// <summary>
	/// Flare on the shot, from the lamps in it: the lights of lamp parts on the loaded
	/// vessels, floodlights and strobes.
	/// </summary>
	/// <remarks>
	/// A lamp flares by how far its light at the lens stands above the light of the scene
	/// around it, and only while the lens can see it. Each flare is a glare, rays that open
	/// up as the lens is stopped down, and ghosts mirrored through the centre of the frame,
	/// all drawn with one additive material.
	/// </remarks>
	internal static class Flares
	{
		// Five tenfolds of light, from the least a lamp is read at to a full flare.
		private static readonly float Span = Mathf.Log(100000f);
		// The least light a lamp is read at, against the scene.
		private const float Least = 1e-6f;
		// A tenth: of a second between line-of-sight tests, of the longest frame the easing
		// takes, and of a beam's light seen from off its cone.
		private const float Tenth = 0.1f;
		// The most lamps flared at once.
		private const int MostLamps = 16;
		// Ghost images per flared lamp.
		private const int Ghosts = 3;

		/// <summary>
		/// Compared with drawnAt in Use; changing it makes the next Use tear down and set up again.
		/// </summary>
		internal static CameraEvent When = CameraEvent.AfterForwardAlpha;
		private static readonly List<Vector3> v = new List<Vector3>();
		private static readonly List<Vector2> uv = new List<Vector2>();
		private static readonly List<Color> tint = new List<Color>();
		private static readonly List<int> corners = new List<int>();

		private sealed class Lamp
		{
			public Light light;
			public Transform glass;   // where the flare is drawn from
			public bool beamed;       // a beam, read by its angle to the lens
			public float half;        // the beam's half angle, in degrees
			public float gather;      // how much brighter a beam is in its cone than a bare lamp
			public string kind;       // what it was found as, for the status line
			public float seen;        // the flare under way, eased towards whether the lamp is
			                          //   in sight, so that it fades rather than switches
			public float shown;       // this frame's answer
			public float atLens, off; // the light at the lens, and the angle off the beam's axis
			public bool sight;        // the last line-of-sight test
		}

		private static readonly List<Lamp> lamps = new List<Lamp>();
		private static readonly List<KeyValuePair<float, int>> order = new List<KeyValuePair<float, int>>();
		/// <summary>
		/// Far enough in the past that the first Use lists the lamps at once.
		/// </summary>
		private static float lookedAt = -10;
		private static float linesAt;

		public static void Use(Camera camera, float amount, float fNumber, float character)
		{
			if (camera == null || amount <= 0.001f)
			{
				Off();
				Said = "off";
				return;
			}
			// A new camera or a new event rebuilds the stage from scratch.
			if (on != camera || drawnAt != When) { Off(); Begin(camera); }

			float now = Time.unscaledTime;
			// The lamps are re-listed at most once a second.
			if (now - lookedAt > 1f) { lookedAt = now; Look(); }
			// Whether a lamp can be seen from the lens is tested ten times a second, not
			// every frame; the flare eases between the answers.
			bool atLamps = now - linesAt > Tenth;
			if (atLamps) linesAt = now;
			// The delta, clamped: it is what the flare eases by.
			float dt = Mathf.Clamp(Time.unscaledDeltaTime, 0f, Tenth);

			Vector3 lens = camera.transform.position;
			// The rays open up as the lens is stopped down past F/2.8.
			float opening = Mathf.SmoothStep(0f, 1f, (fNumber - 2.8f) / 8f);

			// What the lamps are flaring against: the light of the scene, as a factor over
			// night.
			float scene = SceneLight(lens);

			order.Clear();
			for (int index = 0; index < lamps.Count; index++)
			{
				Lamp here = lamps[index];
				// Cleared first, so that a lamp skipped below contributes nothing this frame.
				here.shown = 0f;
				if (here.light == null || here.glass == null || !here.light.isActiveAndEnabled
					|| here.light.intensity <= 0f)
				{
					// A lamp that comes back on fades in from zero rather than from where it left
					// off.
					here.seen = 0f;
					continue;
				}
				Vector3 at = here.glass.position;
				Vector3 from = lens - at;
				float distance = from.magnitude;
				if (distance < 0.3f) continue; // the lens's own body's glow is not a flare
				Vector3 onscreen = camera.WorldToViewportPoint(at);
				// The view is widened by a tenth of the frame on each side, so a lamp just past
				// the edge still flares. It must also lie beyond the near clip plane.
				bool inView = onscreen.z > camera.nearClipPlane && onscreen.x > -0.1f && onscreen.x < 1.1f
					&& onscreen.y > -0.1f && onscreen.y < 1.1f;
				// A beam is gathered into its cone, falls off past its half angle, and seen
				// from well off its axis keeps only a little of its light.
				float lit = 1f;
				if (here.beamed)
				{
					Vector3 axis = Axis(here);
					here.off = Vector3.Angle(axis, from);
					// The falloff widens with the cone. For a 20° half angle the width is 9°, so
					// at 29° off the axis the beam keeps exp(-1), about 0.37, of its gathered
					// light.
					float across = (here.off - here.half) / (0.4f * here.half + 1f);
					// An off-axis floor of a tenth holds up to 60° off the axis and is gone by
					// 95°. The lamp takes whichever of the floor and the cone's light is larger.
					lit = Mathf.Max(Tenth * Mathf.SmoothStep(1f, 0f, (here.off - 60f) / 35f),
						here.gather * (here.off <= here.half ? 1f : Mathf.Exp(-across * across)));
				}
				// Inverse square: the same lamp at twice the distance gives a quarter of the
				// light.
				here.atLens = here.light.intensity * lit / (distance * distance);
				if (lit <= 0f) { here.seen = 0f; continue; } // nothing lit this way
				// How far past the scene the light stands: zero at the least a light is read
				// at and one at five tenfolds over it.
				float span = Mathf.Clamp01(Mathf.Log(Mathf.Max(here.atLens / scene, Least) / Least)
					/ Span);
				// A flare is of the lamp seen past whatever stands in front of it. The line
				// ends a little short of the lamp, towards the lens, and a hit on the lamp's
				// own vessel does not count as a wall.
				bool onLens = inView && span > 0.02f;
				// Only lamps on screen and bright enough are tested, and only on test frames.
				// Otherwise sight keeps its last answer.
				if (onLens && atLamps)
				{
					// from / distance points towards the lens, so the line ends 0.35 m short of
					// the glass.
					Vector3 toward = at + from / distance * 0.35f;
					RaycastHit blocker;
					here.sight = !Physics.Linecast(lens, toward, out blocker,
						268468225, QueryTriggerInteraction.Ignore)
						|| blocker.transform.IsChildOf(here.light.transform.root);
				}
				// span is 0 when the lamp's light is a millionth of the scene's factor or less,
				// and 1 at a tenth or more. A ratio of 1e-3 gives ln(1e3) / ln(1e5) = 0.6.
				float aimed = onLens && here.sight ? 1f : 0f;
				// At 60 frames a second dt is about 0.017, so each frame closes a fifth of the
				// gap. From a twelfth of a second up, it jumps all the way.
				here.seen += (aimed - here.seen) * Mathf.Min(1f, 12f * dt);
				here.shown = span * here.seen;
				if (here.shown > 0.01f) order.Add(new KeyValuePair<float, int>(here.shown, index));
			}
			// Sorted biggest first, so that the brightest MostLamps are what is drawn.
			order.Sort((a, b) => b.Key.CompareTo(a.Key));
			showing.Clear();
			// showing is read by BeforeDrawing at the next cull. Its indices point into lamps as
			// they stand after this call's Look.
			for (int i = 0; i < order.Count && i < MostLamps; i++) showing.Add(order[i]);
			drawAmount = amount;
			drawRays = opening;
			drawCharacter = character;
			int drawn = showing.Count;
			// order is sorted biggest first, so order[0] is the brightest.
			Lamp brightest = order.Count > 0 ? lamps[order[0].Value] : null;
			Said = lamps.Count + " lamps known, " + order.Count + " in sight, " + drawn
				+ " flared, " + cornersDrawn + " corners drawn last ("
				+ (glow != null ? glow.shader.name + (glow.shader.isSupported ? "" : ", not supported") : "no material")
				+ "); rays " + opening.ToString("F2") + "; the scene "
				+ Mathf.Log10(scene).ToString("F1") + " tenfolds over night"
				+ (brightest != null ? "; the brightest a " + brightest.kind + " "
					+ (brightest.glass.position - lens).magnitude.ToString("F0") + " m off"
					+ (brightest.beamed ? ", " + brightest.off.ToString("F0")
						+ "° off its beam's middle" : "")
					+ ", shown " + brightest.shown.ToString("F2") : "");
		}

		/// <summary>
		/// The direction a lamp's light runs along: from its glass to the light where the
		/// two differ, and the light's own forward where the light is its own glass.
		/// </summary>
		private static Vector3 Axis(Lamp l)
		{
			return l.glass != l.light.transform
				? (l.light.transform.position - l.glass.position).normalized
				: l.light.transform.forward;
		}

		/// <summary>
		/// How bright the scene around the lens is, as a factor over night: one with the
		/// sun well below the horizon, ten thousand with it well above.
		/// </summary>
		private static float SceneLight(Vector3 eye)
		{
			CelestialBody sun = Planetarium.fetch != null ? Planetarium.fetch.Sun : null;
			CelestialBody body = FlightGlobals.currentMainBody;
			// With no sun, no main body, or the sun as the main body, the scene counts as night.
			if (sun == null || body == null || body == sun) return 1f;
			// The sun's height over the horizontal, and how far the horizon sinks below
			// the horizontal at the eye's height.
			Vector3d from = (Vector3d)eye - body.position;
			double distance = from.magnitude;
			// The sun's angle above the plane square to the up direction at the eye.
			float altitude = Mathf.Rad2Deg * Mathf.Asin((float)Vector3d.Dot(
				from / distance, (sun.position - (Vector3d)eye).normalized));
			// The horizon's dip below that plane. For example, a body of radius 600 km seen from
			// 610 km from its centre gives acos(0.984), about 10.4°. Inside the radius it is 0.
			float dip = distance > body.Radius
				? Mathf.Rad2Deg * Mathf.Acos((float)(body.Radius / distance)) : 0f;
			// Four tenfolds between night and day, over twelve degrees of the sun's height
			// about the horizon.
			return Mathf.Pow(10f, 4f * Mathf.Clamp01((altitude + dip + 6f) / 12f));
		}

		/// <summary>
		/// Each ghost's place is the lamp's place times its factor. Negative factors put the ghost
		/// across the centre. All three arrays hold Ghosts entries.
		/// </summary>
		private static readonly float[] GhostAt = { -0.55f, -0.22f, 0.38f };
		private static readonly float[] GhostSize = { 0.09f, 0.05f, 0.035f };
		private static readonly Color[] GhostTint =
		{
			new Color(0.45f, 0.75f, 0.5f),
			new Color(0.75f, 0.45f, 0.85f),
			new Color(0.9f, 0.7f, 0.4f)
		};
		private static readonly List<KeyValuePair<float, int>> showing
			= new List<KeyValuePair<float, int>>();

		/// <summary>
		/// Every camera's pre-cull calls this, but only the camera the stage was set up on is drawn
		/// for.
		/// </summary>
		private static void BeforeDrawing(Camera cam)
		{
			if (cam == null || cam != on || quads == null) return;
			// Quad widths are divided by this and multiplied back when placed in the world, so
			// each flare stays square on screen.
			float aspect = Mathf.Max(0.2f, cam.aspect);
			v.Clear(); uv.Clear(); tint.Clear(); corners.Clear();
			foreach (var pick in showing)
			{
				// Guards an index that no longer fits the list.
				if (pick.Value >= lamps.Count) continue;
				Lamp lamp = lamps[pick.Value];
				if (lamp.light == null || lamp.glass == null) continue; // a lamp gone since the listing
				float shown = pick.Key;
				Vector3 onscreen = cam.WorldToViewportPoint(lamp.glass.position);
				if (onscreen.z <= 0f) continue;
				// The lamp's place on the screen, from -1 to 1 across.
				Vector2 at = new Vector2(onscreen.x * 2f - 1f, onscreen.y * 2f - 1f);
				Color colour = lamp.light.color;
				// A glare runs from 0.03 wide at 0.25 strength for the faintest lamp to 0.33 wide
				// at full strength for shown = 1.
				Quad(at, GlareSize(shown), aspect, 0, colour * (drawAmount * GlareStrength(shown)));
				// Rays appear once the lens is stopped down just past F/2.8.
				if (drawRays > 0.01f)
					Quad(at, RaysSize(shown), aspect, 1, colour * (drawAmount * RaysStrength(shown)));
				// Ghosts, mirrored through the centre, for the brighter lamps only.
				if (drawCharacter > 0.01f && shown > 0.3f)
					for (int g = 0; g < Ghosts; g++)
						Quad(at * GhostAt[g], GhostSize[g] * (0.8f + 0.4f * shown), aspect, 2,
							new Color(colour.r * GhostTint[g].r, colour.g * GhostTint[g].g,
								colour.b * GhostTint[g].b) * (drawAmount * 0.15f * shown * shown * drawCharacter));
			}
			// World space, a hair beyond the near clip plane: the heights and widths at that
			// distance come from this camera's own field of view.
			Transform c = cam.transform;
			// Screen coordinates from -1 to 1 reach the frame's edges at this distance. The z of
			// each vertex is not used.
			float distance = Mathf.Max(0.05f, cam.nearClipPlane * 1.5f);
			float tan = Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float tanSide = tan * aspect;
			Vector3 center = c.position + c.forward * distance;
			Vector3 right = c.right * (tanSide * distance);
			Vector3 up = c.up * (tan * distance);
			placed.Clear();
			foreach (var p in v) placed.Add(center + right * p.x + up * p.y);
			// Cleared before the new vertices, so that old triangles never point past a shorter
			// vertex list.
			quads.Clear();
			quads.SetVertices(placed);
			quads.SetUVs(0, uv);
			quads.SetColors(tint);
			quads.SetTriangles(corners, 0);
			cornersDrawn = placed.Count;
			if (ByObject)
			{
				if (holder != null) holder.SetActive(placed.Count > 0);
			}
			else if (placed.Count > 0) Graphics.DrawMesh(quads, Matrix4x4.identity, glow, 0, cam, 0, null, false, false);
		}

		private static float GlareSize(float s) { return 0.03f + 0.30f * s; }
		private static float GlareStrength(float s) { return 0.25f + 0.75f * s; }
		private static float RaysSize(float s) { return (0.06f + 0.5f * s) * (0.4f + 0.6f * drawRays); }
		private static float RaysStrength(float s) { return 0.9f * s * drawRays; }

		// Four vertices, two triangles, at a point on the screen.
		private static void Quad(Vector2 p, float size, float aspect, int shape, Color c)
		{
			int i = v.Count;
			float sx = size / aspect;
			float sy = size;
			float z = -0.999f;
			v.Add(new Vector3(p.x - sx, p.y - sy, z));
			v.Add(new Vector3(p.x + sx, p.y - sy, z));
			v.Add(new Vector3(p.x - sx, p.y + sy, z));
			v.Add(new Vector3(p.x + sx, p.y + sy, z));
			// Picks the shape's third of the 384-pixel-wide picture: 0 is the glare, 1 the rays, 2
			// the ghost.
			float u0 = shape / 3f; float u1 = (shape + 1) / 3f;
			uv.Add(new Vector2(u0, 0f)); uv.Add(new Vector2(u1, 0f));
			uv.Add(new Vector2(u0, 1f)); uv.Add(new Vector2(u1, 1f));
			c.a = 1f;
			tint.Add(c); tint.Add(c); tint.Add(c); tint.Add(c);
			corners.Add(i); corners.Add(i + 2); corners.Add(i + 1);
			corners.Add(i + 1); corners.Add(i + 2); corners.Add(i + 3);
		}

		/// <summary>
		/// The lamps in the scene: the lights of every light module on the loaded vessels,
		/// then floodlights and strobes found by their names.
		/// </summary>
		private static void Look()
		{
			// Lamps whose light or glass was destroyed are let go.
			lamps.RemoveAll(l => l.light == null || l.glass == null);
			// known keeps each light to one Lamp. A light already listed keeps its Lamp and its
			// fade.
			var known = new HashSet<Light>();
			foreach (var l in lamps) known.Add(l.light);
			foreach (var vessel in FlightGlobals.VesselsLoaded)
			{
				if (vessel == null) continue;
				foreach (var part in vessel.parts)
				{
					if (part == null) continue;
					foreach (var m in part.Modules)
					{
						var module = m as ModuleLight;
						if (module == null || module.lights == null) continue;
						foreach (var light in module.lights)
						{
							if (light == null || !known.Add(light)) continue;
							// A spot light is a beam along its own forward.
							lamps.Add(Of(light, light.transform, light.type == LightType.Spot,
								0.5f * light.spotAngle, "lamp part"));
						}
					}
				}
			}
			// Lights on no vessel: a floodlight's light under its lamp, beamed from the lamp
			// to the light where the two stand apart, and strobes by their own name.
			foreach (var f in UnityEngine.Object.FindObjectsOfType<Light>())
			{
				if (f == null || known.Contains(f)) continue;
				Transform floodlight = f.transform.parent;
				if (floodlight != null && f.name == "light"
					&& floodlight.name.StartsWith("floodlight lamp "))
				{
					known.Add(f);
					// A floodlight is a beam only where its light stands more than 0.1 m from the
					// lamp. Otherwise it is read as a bare lamp.
					lamps.Add(Of(f, floodlight, (f.transform.position
						- floodlight.position).sqrMagnitude > 0.01f, 6f, "floodlight"));
				}
				else if (f.name == "Natural Light strobe's light")
				{
					known.Add(f);
					lamps.Add(Of(f, f.transform, false, 0f, "strobe"));
				}
			}
		}

		// A lamp, its beam's half angle kept within 2..80 degrees; a beam's light is
		// gathered by the share of the sphere its cone covers.
		private static Lamp Of(Light light, Transform glass, bool beamed, float half,
			string kind)
		{
			// gather is two over the cone's share of the sphere, and grows quickly as the cone
			// narrows. 30° gives 2 / (1 - 0.866), about 15. 6° gives about 365.
			half = Mathf.Clamp(half, 2f, 80f);
			return new Lamp { light = light, glass = glass, beamed = beamed, half = half,
				gather = beamed ? 2f / (1f - Mathf.Cos(half * Mathf.Deg2Rad)) : 1f, kind = kind };
		}

		/// <summary>Sets up the quads, their material and the object that draws them.</summary>
		private static void Begin(Camera camera)
		{
			on = camera;
			if (quads == null)
			{
				quads = new Mesh { name = HolderName };
				quads.MarkDynamic();
				quads.bounds = new Bounds(Vector3.zero, Vector3.one * 100000f);
			}
			if (glow == null)
			{
				// Additive: a flare is light added over the scene.
				var shader = Shader.Find("Legacy Shaders/Particles/Additive")
					?? Shader.Find("Particles/Additive");
				glow = new Material(shader) { name = HolderName,
					mainTexture = Picture() };
				// A grey of one half is the neutral tint for this shader.
				if (glow.HasProperty("_TintColor")) glow.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
			}
			if (ByObject && holder == null)
			{
				// One left behind by an earlier load goes first.
				var found = GameObject.Find(HolderName);
				if (found != null) UnityEngine.Object.Destroy(found);
				holder = new GameObject(HolderName) { layer = 0 };
				// The holder outlives scene changes. Off is what destroys it.
				UnityEngine.Object.DontDestroyOnLoad(holder);
				var filter = holder.AddComponent<MeshFilter>();
				filter.sharedMesh = quads;
				var renderer = holder.AddComponent<MeshRenderer>();
				renderer.sharedMaterial = glow;
				renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				renderer.receiveShadows = false;
				renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
				renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
				renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
				renderer.allowOcclusionWhenDynamic = false;
				// The mesh has no vertices yet — hidden until the hook draws.
				holder.SetActive(false);
			}
			// Removed first, so the handler is registered once however often Begin runs.
			Camera.onPreCull -= BeforeDrawing;
			Camera.onPreCull += BeforeDrawing;
			drawnAt = When;
		}

		/// <summary>Let go of the lens's stage.</summary>
		public static void Off()
		{
			// The mesh and material are kept, for the next Begin to reuse.
			if (holder != null) { UnityEngine.Object.Destroy(holder); }
			holder = null;
			Camera.onPreCull -= BeforeDrawing;
			if (on != null && draw != null) on.RemoveCommandBuffer(drawnAt, draw);
			if (draw != null) draw.Release();
			draw = null;
			on = null;
		}

		internal static Texture2D Picture(bool mips = false)
		{
			// Three 128-pixel shapes side by side: the glare, the rays and the ghost.
			var texture = new Texture2D(384, 128, TextureFormat.RGBA32, mips) { name = "Cinema Camera flare shapes", wrapMode = TextureWrapMode.Clamp, filterMode = mips ? FilterMode.Trilinear : FilterMode.Bilinear };
			var p = new Color[49152]; // 3 * 128 * 128
			for (int y = 0; y < 128; y++)
				for (int x = 0; x < 128; x++)
				{
					float across = (x + 0.5f) / 128f * 2f - 1f;
					float up = (y + 0.5f) / 128f * 2f - 1f;
					float R = (float)Math.Sqrt(across * across + up * up);
					float angle = Mathf.Atan2(up, across);
					float glare = (Mathf.Clamp01(Mathf.Exp(-R * R * 45f) + 0.45f * Mathf.Exp(-R * 4.5f)
						+ 0.15f * Mathf.Exp(-R * 1.8f))) * Mathf.Clamp01((1f - R) * 3f);
					// |cos 4·angle| peaks every 45°, giving eight narrow spikes that thin out away from
					// the centre.
					float spikes = Mathf.Clamp01(Mathf.Pow(Mathf.Abs(Mathf.Cos(4f * angle)), 48f)
						/ (1f + 7f * R) * Mathf.Clamp01((1f - R) * 3f) + 0.3f * Mathf.Exp(-R * R * 40f));
					// Octagon aperture: how far out the point is, as a share of the way to its edge.
					float d = R * Mathf.Cos(Mathf.Repeat(angle + 22.5f * Mathf.Deg2Rad, 45f * Mathf.Deg2Rad) - 22.5f * Mathf.Deg2Rad)
						/ Mathf.Cos(22.5f * Mathf.Deg2Rad);
					// A ring brighter towards the octagon's edge, cut off between 0.88 and 0.98 of
					// the way to it.
					float soft = (0.55f + 0.45f * Mathf.SmoothStep(0.55f, 0.9f, d))
						* (1f - Mathf.SmoothStep(0.88f, 0.98f, d));
					// Row y holds the three shapes side by side: index y * 384 + k * 128 + x. For
					// y = 1, shape 2, x = 5 that is 645.
					p[(y * 3 + 0) * 128 + x] = new Color(glare, glare, glare);
					p[(y * 3 + 1) * 128 + x] = new Color(spikes, spikes, spikes);
					p[(y * 3 + 2) * 128 + x] = new Color(soft, soft, soft);
				}
			// Passing true frees the CPU copy, so the pixels cannot be read or set again.
			texture.SetPixels(p); texture.Apply(mips, true);
			return texture;
		}

		/// <summary>What the pass said last frame, for the inspector's status line.</summary>
		internal static string Said = "";
		/// <summary>On: drawn as an object in the scene, shown and hidden before each cull.
		/// Off: drawn with Graphics.DrawMesh for the camera.</summary>
		internal static bool ByObject = true;
		private static GameObject holder;
		private const string HolderName = "Cinema Camera flares";

		/// <summary>
		/// Set in Use and read in BeforeDrawing at the next cull.
		/// </summary>
		private static float drawAmount, drawRays, drawCharacter;
		private static int cornersDrawn;
		private static CommandBuffer draw;
		private static Camera on;
		private static CameraEvent drawnAt;
		private static Mesh quads;
		// One additive material draws every kind of flare.
		private static Material glow;
		// The quads' corners in world space, rebuilt each frame.
		private static readonly List<Vector3> placed = new List<Vector3>();
	}
}
