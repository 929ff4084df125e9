using System.Collections.Generic;
using UnityEngine;

namespace CineCamera
{
	/// <summary>
	/// What the cabin wall in front of a cockpit view is, measured.
	/// </summary>
	internal sealed class CockpitFocus
	{
		/// <summary>
		/// Starts at -1, the "nothing ahead" answer, until the first measurement.
		/// </summary>
		private float found = -1f;
		private Renderer[] pieces;
		private float piecesAt;
		private float measuredAt;
		private readonly Dictionary<Mesh, KeyValuePair<Vector3[], int[]>> shapes =
			new Dictionary<Mesh, KeyValuePair<Vector3[], int[]>>();
		private readonly List<KeyValuePair<float, Renderer>> boxes =
			new List<KeyValuePair<float, Renderer>>();
		/// <summary>
		/// RaycastNonAlloc drops hits past the sixteenth and returns them in no set order, so the
		/// loop below keeps the nearest.
		/// </summary>
		private readonly RaycastHit[] hits = new RaycastHit[16];

		/// <summary>
		/// Metres to the cabin structure straight ahead of the camera, or -1 when nothing
		/// is within thirty metres. Measured at most five times a second.
		/// </summary>
		public float Distance(Camera cockpit)
		{
			if (cockpit == null) return -1f;
			if (Time.unscaledTime < measuredAt) return found;
			measuredAt = Time.unscaledTime + 0.2f; // five times a second

			Vector3 from = cockpit.transform.position;
			Vector3 ahead = cockpit.transform.forward;
			float distance = float.MaxValue;
			int got = Physics.RaycastNonAlloc(from, ahead, hits, 30f, 1114112,
				QueryTriggerInteraction.Collide);
			for (int i = 0; i < got; i++)
			{
				var hit = hits[i];
				if (hit.collider == null) continue;
				if (hit.distance >= distance) continue;
				// A trigger counts only when it belongs to an internal prop. Other triggers are
				// passed through.
				if (hit.collider.isTrigger && hit.collider.GetComponentInParent<InternalProp>() == null)
					continue;
				distance = hit.distance;
			}

			// The colliders do not cover all that the cabin shows, so the renderers of the
			// internal space are tested as well; their list is re-read every three seconds.
			if (InternalSpace.Instance != null && (pieces == null || Time.unscaledTime > piecesAt))
			{
				pieces = InternalSpace.Instance.GetComponentsInChildren<Renderer>();
				piecesAt = Time.unscaledTime + 3f;
			}
			if (pieces != null)
			{
				var ray = new Ray(from, ahead);
				boxes.Clear();
				foreach (var p in pieces)
				{
					if (p == null || !p.enabled || !p.gameObject.activeInHierarchy) continue;
					var m = p.sharedMaterial;
					if (m != null && m.renderQueue >= 2900) continue; // the windows
					Bounds b = p.bounds;
					// The distance to a box only orders the pieces; their meshes give the hit.
					float dist = 0f;
					// && binds before ||, so a box that holds the camera is kept with a key of 0
					// whatever the range tests say, and it is asked first.
					if (b.Contains(from) || b.IntersectRay(ray, out dist) && !(dist > 30f) && !(dist >= distance))
						boxes.Add(new KeyValuePair<float, Renderer>(dist, p));
				}
				boxes.Sort((a, b) => a.Key.CompareTo(b.Key));
				int asked = 0;
				foreach (var p in boxes)
				{
					if (p.Key >= distance) break; // already better than anything left
					// The count is read before it is raised, so at most thirteen meshes are tested
					// per measurement.
					if (asked++ > 12) break;
					float dist = Hit(p.Value, ray);
					if (dist > 0f && dist < distance) distance = dist;
				}
			}

			// Mesh hits are not capped at thirty metres, so the range is applied again here.
			// float.MaxValue also ends as -1.
			found = distance < 30f ? distance : -1f;
			return found;
		}

		private float Hit(Renderer piece, Ray ray)
		{
			MeshFilter filter = piece.GetComponent<MeshFilter>();
			Mesh mesh = filter != null ? filter.sharedMesh : null;
			// The box entry stands in for the mesh. A box around the camera gives no answer rather
			// than zero.
			if (mesh == null || !mesh.isReadable)
			{
				Bounds b = piece.bounds;
				float dist;
				if (b.Contains(ray.origin) || !b.IntersectRay(ray, out dist)) return -1f;
				return dist; // out of a box for a mesh that cannot be asked anything better
			}
			KeyValuePair<Vector3[], int[]> shape;
			// Each mesh's arrays are read once and kept. A mesh that throws is kept as empty, so
			// it is never read again and gives no hit.
			if (!shapes.TryGetValue(mesh, out shape))
			{
				try
				{
					shape = new KeyValuePair<Vector3[], int[]>(mesh.vertices, mesh.triangles);
				}
				catch (System.Exception)
				{
					shape = new KeyValuePair<Vector3[], int[]>(new Vector3[0], new int[0]);
				}
				shapes[mesh] = shape;
			}
			Transform tf = piece.transform;
			// scale is the local length of one world metre along the ray. With a uniform scale of
			// 2 it is 0.5, and a hit 1.5 local units off is 1.5 / 0.5 = 3 m.
			Vector3 origin = tf.InverseTransformPoint(ray.origin);
			Vector3 direction = tf.InverseTransformVector(ray.direction);
			float scale = direction.magnitude;
			if (scale < 1e-6f) return -1f;
			direction /= scale;

			var verts = shape.Key;
			var tris = shape.Value;
			float best = float.MaxValue;
			// Ray-triangle test for each whole triangle. A trailing partial triangle is skipped.
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 v0 = verts[tris[i]];
				Vector3 edge1 = verts[tris[i + 1]] - v0;
				Vector3 edge2 = verts[tris[i + 2]] - v0;
				Vector3 perpend = Vector3.Cross(direction, edge2);
				float det = Vector3.Dot(edge1, perpend);
				// A near-zero determinant means the ray runs along the triangle's plane. Its sign
				// is not tested, so faces are hit from either side.
				if (det > -1e-9f && det < 1e-9f) continue;
				float inverse = 1f / det;
				Vector3 side = origin - v0;
				float u = Vector3.Dot(side, perpend) * inverse;
				if (u < 0f || u > 1f) continue;
				Vector3 aside = Vector3.Cross(side, edge1);
				float v = Vector3.Dot(direction, aside) * inverse;
				if (v < 0f || u + v > 1f) continue;
				float dist = Vector3.Dot(edge2, aside) * inverse;
				if (dist > 1e-4f && dist < best) best = dist;
			}
			if (!(best < float.MaxValue)) return -1f;
			return best / scale; // from local units back to metres
		}

		/// <summary>
		/// Lets go of the cabin's renderers and meshes, so the next measurement re-reads them.
		/// </summary>
		public void Forget()
		{
			pieces = null;
			shapes.Clear();
			found = -1f;
			// Zero makes the next call measure at once.
			measuredAt = 0f;
		}
	}
}
