// Stand-in for UnityEngine (physics): Collider, SphereCollider, CapsuleCollider, Rigidbody (moved each fixed step:
// gravity when useGravity, drag, position += velocity * dt; nothing when kinematic; no contacts), and Physics queries
// against the flat ground plane y = 0 (layer 11, collider Physics.Ground) and the live sphere/capsule colliders
// (world shape from the transform: centre via TransformPoint, radius times the largest lossy scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial class Collider : Component
    {
        [SerializeField] bool m_Enabled = true, m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        // World shape as a capsule: segment a-b and radius r (a sphere when a == b).
        internal virtual void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.position; r = 0f; }
    }

    public partial class SphereCollider : Collider
    {
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] Vector3 m_Center;
        public float radius { get => m_Radius; set => m_Radius = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        internal override void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.TransformPoint(m_Center); r = m_Radius * MaxScale; }
    }

    public partial class CapsuleCollider : Collider
    {
        [SerializeField] float m_Radius = 0.5f, m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        [SerializeField] Vector3 m_Center;
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int direction { get => m_Direction; set => m_Direction = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        internal override void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            var axis = m_Direction == 0 ? Vector3.right : m_Direction == 1 ? Vector3.up : Vector3.forward;
            var c = transform.TransformPoint(m_Center);
            r = m_Radius * MaxScale;
            float half = Mathf.Max(0f, m_Height * Mathf.Abs(transform.lossyScale[m_Direction]) * 0.5f - r);
            var d = transform.rotation * axis * half;
            a = c - d; b = c + d;
        }
    }

    public partial class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f, m_Drag;
        [SerializeField] bool m_UseGravity = true, m_IsKinematic;
        Vector3 v;
        public float mass { get => m_Mass; set => m_Mass = value; }
        public float drag { get => m_Drag; set => m_Drag = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 velocity { get => v; set => v = value; }
        internal void Integrate(float dt)
        {
            if (m_IsKinematic) return;
            if (m_UseGravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - m_Drag * dt);
            transform.position += v * dt;
        }
    }

    public partial struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        static Collider ground;
        // The ground plane's collider (a prefab-side object on layer 11, never in LiveColliders).
        public static Collider Ground { get { if (!ground) { var g = Engine.NewPrefab("World"); g.layer = 11; ground = g.AddComponent<Collider>(); } return ground; } }

        static bool Accepts(Collider c, int mask, QueryTriggerInteraction q) =>
            (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers)));
        static Vector3 Closest(Vector3 a, Vector3 b, Vector3 p) { var ab = b - a; float l = ab.sqrMagnitude; return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l); }
        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            var m = o - c; float b = Vector3.Dot(m, d), disc = b * b - (Vector3.Dot(m, m) - r * r);
            if (disc < 0f) return -1f;
            float t = -b - Mathf.Sqrt(disc);
            return t >= 0f ? t : -1f;
        }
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

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var d = direction.normalized;
            float best = maxDistance; bool any = false;
            if ((layerMask & (1 << 11)) != 0 && d.y < 0f && origin.y >= 0f && -origin.y / d.y <= best)
            {
                best = -origin.y / d.y; any = true;
                var p = origin + d * best; p.y = 0f;
                hitInfo = new RaycastHit { point = p, normal = Vector3.up, distance = best, collider = Ground };
            }
            foreach (var c in Engine.LiveColliders)
            {
                if (!Accepts(c, layerMask, queryTriggerInteraction)) continue;
                c.Shape(out var a, out var b, out var r);
                float t = RayCapsule(origin, d, a, b, r);
                if (t < 0f || t > best) continue;
                best = t; any = true;
                var p = origin + d * t;
                hitInfo = new RaycastHit { point = p, normal = (p - Closest(a, b, p)).normalized, distance = t, collider = c };
            }
            return any;
        }

        static IEnumerable<Collider> Overlap(Vector3 p, float radius, int mask, QueryTriggerInteraction q)
        {
            if ((mask & (1 << 11)) != 0 && p.y - radius <= 0f) yield return Ground;
            foreach (var c in Engine.LiveColliders)
            {
                if (!Accepts(c, mask, q)) continue;
                c.Shape(out var a, out var b, out var r);
                if ((p - Closest(a, b, p)).magnitude <= radius + r) yield return c;
            }
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in Overlap(position, radius, layerMask, queryTriggerInteraction)) { if (n >= results.Length) break; results[n++] = c; }
            return n;
        }
    }
}
