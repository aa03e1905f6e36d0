// Stand-in for the Unity engine (not Unity's code): plain physics. Every collider is a world box from
// its transform and size; triggers, raycasts, the character controller and rigidbody motion work on
// those boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents => size / 2;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        public bool Intersects(Bounds o) => min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        /// <summary>The stand-in's local box for every collider kind; the shaped kinds set it from their own sizes.</summary>
        public Vector3 size = Vector3.one;

        internal virtual Vector3 LocalSize => size;

        public Bounds bounds
        {
            get
            {
                Vector3 e = LocalSize / 2, lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                    hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
                }
                return new Bounds((lo + hi) / 2, hi - lo);
            }
        }

        internal bool Active => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider { }
    public class MeshCollider : Collider { }
    public class TerrainCollider : Collider { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Vector3 LocalSize => Vector3.one * radius * 2;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2;
        internal override Vector3 LocalSize => new Vector3(radius * 2, height, radius * 2);
    }

    public class CharacterController : CapsuleCollider
    {
        public bool isGrounded { get; private set; }

        /// <summary>Moves by motion and stops on the top of a solid collider below.</summary>
        public void Move(Vector3 motion)
        {
            float startBottom = bounds.min.y;
            transform.position += motion;
            isGrounded = false;
            // Upward moves are never checked, and no move is ever blocked sideways or overhead:
            // the only correction is the drop onto a ground top below. Unity's controller collides
            // in every direction.
            if (motion.y > 0) return;
            Bounds b = bounds;
            float ground = float.NegativeInfinity;
            foreach (Collider c in Physics.Solids())
            {
                if (c == this) continue;
                Bounds o = c.bounds;
                bool over = b.min.x < o.max.x && b.max.x > o.min.x && b.min.z < o.max.z && b.max.z > o.min.z;
                if (over && o.max.y <= startBottom + 0.05f && o.max.y >= b.min.y - 0.05f) ground = Math.Max(ground, o.max.y);
            }
            if (float.IsNegativeInfinity(ground)) return;
            transform.position += Vector3.up * (ground - b.min.y);
            isGrounded = true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1, drag;

        public void AddForce(Vector3 force) => velocity += force / mass * Time.fixedDeltaTime;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        internal static IEnumerable<Collider> Solids() => UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled && !c.isTrigger);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity) =>
            Cast(origin, direction, maxDistance, out _);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Cast(ray.origin, ray.direction, float.PositiveInfinity, out hitInfo);

        /// <summary>The nearest solid collider along the ray, skipping any that holds the origin.</summary>
        static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 d = direction.normalized;
            float best = maxDistance + 1e-3f;
            foreach (Collider c in Solids())
            {
                Bounds b = c.bounds;
                if (b.Contains(origin)) continue;
                float near = 0, far = float.PositiveInfinity;
                for (int axis = 0; axis < 3 && near <= far; axis++)
                {
                    float o = origin[axis], v = d[axis], lo = b.min[axis], hi = b.max[axis];
                    if (Math.Abs(v) < 1e-8f) { if (o < lo || o > hi) near = float.PositiveInfinity; continue; }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near < best)
                {
                    best = near;
                    hit = new RaycastHit { collider = c, point = origin + d * near, distance = near };
                }
            }
            return hit.collider != null;
        }

        /// <summary>One fixed step: rigidbodies move, then trigger messages go to both objects of each pair.</summary>
        internal static void Step(float dt)
        {
            foreach (Rigidbody body in UnityEngine.Object.FindObjectsOfType<Rigidbody>())
            {
                // Bodies move only by velocity and drag, with no gravity and no collision against
                // solids, unlike Unity, where a Rigidbody falls under gravity by default.
                body.transform.position += body.velocity * dt;
                body.velocity *= Math.Max(0, 1 - body.drag * dt);
            }
            var colliders = UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c => (c, c.bounds)).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var (a, ab) = colliders[i];
                    var (b, bb) = colliders[j];
                    // Pairs form without any Rigidbody on either side, while Unity sends trigger
                    // messages only when one of the two has a Rigidbody or CharacterController.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && ab.Intersects(bb)) now.Add((a, b));
                }
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList()) Send(pair, "OnTriggerExit");
            foreach (var pair in now) Send(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            touching = now;
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            foreach (var (self, other) in new[] { (pair.a, pair.b), (pair.b, pair.a) })
                if (!self.destroyed && self.gameObject.activeInHierarchy)
                    foreach (MonoBehaviour behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToList())
                        Engine.Call(behaviour, message, other);
        }
    }
}
