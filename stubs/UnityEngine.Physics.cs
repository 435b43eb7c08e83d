// Stand-in for UnityEngine (physics): Collider, SphereCollider, CapsuleCollider, Rigidbody (moved each fixed step:
// gravity when useGravity, drag, position += velocity * dt; nothing when kinematic; no contacts), Physics.gravity (the
// game's (0, -30, 0), for rigidbodies and the character motor alike), and Physics queries against the flat ground plane
// y = 0 (layer 11, Raycast only) and the live, enabled sphere/capsule colliders (world shape from the transform: centre
// at the transform, radius times the largest lossy scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public partial class Collider : Component
    {
        public bool enabled = true, isTrigger;
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        // World shape as a capsule: segment a-b and radius r (a sphere when a == b).
        internal virtual void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.position; r = 0f; }
    }
    public partial class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.position; r = radius * MaxScale; }
    }
    public partial class CapsuleCollider : Collider
    {
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward, c = transform.position, s = transform.lossyScale;
            r = radius * MaxScale;
            var d = transform.rotation * axis * Mathf.Max(0f, height * Mathf.Abs(direction == 0 ? s.x : direction == 1 ? s.y : s.z) * 0.5f - r);
            a = c - d; b = c + d;
        }
    }
    public partial class Rigidbody : Component
    {
        public float mass = 1f, drag;
        public bool useGravity = true, isKinematic;
        public Vector3 velocity { get; set; }
        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            // The body moves straight through other colliders here, whereas Unity would stop it
            // and push it out on contact.
            transform.position += velocity * dt;
        }
    }
    public static partial class Physics
    {
        /// <summary>
        /// Gravity is fixed at (0, -30, 0) here, unlike Unity's default of (0, -9.81, 0).
        /// </summary>
        public static Vector3 gravity = new Vector3(0f, -30f, 0f);
        static IEnumerable<(Collider c, Vector3 a, Vector3 b, float r)> Shapes(int mask, QueryTriggerInteraction q)
        {
            foreach (var c in Engine.LiveColliders)
                if ((mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)) { c.Shape(out var a, out var b, out var r); yield return (c, a, b, r); }
        }
        static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p) { var ab = b - a; float l = ab.sqrMagnitude; return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l); }
        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            var m = o - c; float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - r * r), t = -b - Mathf.Sqrt(disc);
            return disc >= 0f && t >= 0f ? t : -1f;
        }
        // Distance along the ray to the capsule's surface, -1 when missed or when starting inside.
        static float RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
        {
            if ((o - Closest(a, b, o)).sqrMagnitude < r * r) return -1f;
            float best = -1f;
            void Take(float t) { if (t >= 0f && (best < 0f || t < best)) best = t; }
            Take(RaySphere(o, d, a, r)); Take(RaySphere(o, d, b, r));
            var n = b - a; float len = n.magnitude;
            if (len > 1e-6f)
            {
                var u = n / len; var m = o - a;
                var dp = d - u * Vector3.Dot(d, u); var mp = m - u * Vector3.Dot(m, u);
                float A = Vector3.Dot(dp, dp), B = Vector3.Dot(mp, dp), C = Vector3.Dot(mp, mp) - r * r, disc = B * B - A * C;
                if (A > 1e-12f && disc >= 0f)
                {
                    float t = (-B - Mathf.Sqrt(disc)) / A, s = Vector3.Dot(m + d * t, u);
                    if (s >= 0f && s <= len) Take(t);
                }
            }
            return best;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var d = direction.normalized;
            // When layer 11 is in the mask, any ray that starts at or above y = 0 and points
            // downward counts as a hit on the ground within reach, a plane Unity itself does not
            // supply.
            if ((layerMask & (1 << 11)) != 0 && d.y < 0f && origin.y >= 0f && -origin.y / d.y <= maxDistance) return true;
            foreach (var (_, a, b, r) in Shapes(layerMask, queryTriggerInteraction)) { float t = RayCapsule(origin, d, a, b, r); if (t >= 0f && t <= maxDistance) return true; }
            return false;
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int n = 0;
            foreach (var (c, a, b, r) in Shapes(layerMask, queryTriggerInteraction))
                if (n < results.Length && (position - Closest(a, b, position)).magnitude <= radius + r) results[n++] = c;
            return n;
        }
    }
}
