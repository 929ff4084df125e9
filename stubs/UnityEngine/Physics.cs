// A stand-in for the Unity engine's physics queries (UnityEngine.dll cannot be had here): rays and lines against the
// enabled colliders in the scene, each taken as its box, nearest first, the layer mask honoured.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Collider() { all.Add(this); }

        internal override void Destroyed()
        {
            base.Destroyed();
            all.Remove(this);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// Every collider is tested as an axis-aligned box around its transformed corners, so a
        /// rotated box is hit over a larger space than its real shape. Unity tests the exact shape.
        /// </summary>
        public override Bounds bounds => Bounds.Around(center - size * 0.5f, center + size * 0.5f, transform.TransformPoint);
    }

    public class Rigidbody : Component { }

    public struct RaycastHit
    {
        public float distance { get; internal set; }
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public static class Physics
    {
        static IEnumerable<RaycastHit> Hits(Vector3 origin, Vector3 direction, float most, int mask, QueryTriggerInteraction triggers)
        {
            var ray = new Ray(origin, direction);
            foreach (var c in all())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (mask & 1 << c.gameObject.layer) == 0) continue;
                if (c.isTrigger && triggers == QueryTriggerInteraction.Ignore) continue;
                var box = c.bounds;
                // A ray that starts inside a collider does not hit it.
                if (box.Contains(origin) || !box.IntersectRay(ray, out float distance) || distance > most) continue;
                yield return new RaycastHit { distance = distance, point = origin + ray.direction * distance, collider = c };
            }
            IEnumerable<Collider> all() => Collider.all.ToArray();
        }

        static IEnumerable<RaycastHit> Nearest(IEnumerable<RaycastHit> hits) => hits.OrderBy(h => h.distance);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            hit = Nearest(Hits(origin, direction, maxDistance, layerMask, queryTriggerInteraction)).FirstOrDefault();
            return hit.collider != null;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction)
        {
            int n = 0;
            // Results come sorted nearest first here. Unity leaves the order of RaycastNonAlloc
            // results unspecified.
            foreach (var hit in Nearest(Hits(origin, direction, maxDistance, layerMask, queryTriggerInteraction)).Take(results.Length))
                results[n++] = hit;
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Raycast(start, end - start, out hit, (end - start).magnitude, layerMask, queryTriggerInteraction);
    }
}
