// Stand-in for the game Risk of Rain 2 (RoR2.Projectile): firing projectiles, ghosts that follow them, straight flight
// with a lifetime, overlap hitboxes and impact explosions, checked against hurtboxes on the entityPrecise layer.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2.Projectile
{
    public partial class ProjectileManager
    {
        public static ProjectileManager instance { get; } = new ProjectileManager();
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            if (!prefab) return;
            var go = Object.Instantiate(prefab, position, rotation);
            var pc = go.GetComponent<ProjectileController>(); if (pc) pc.owner = owner;
            var pd = go.GetComponent<ProjectileDamage>();
            if (pd) { pd.damage = damage; pd.force = force; pd.crit = crit; pd.damageColorIndex = damageColorIndex; }
            var ps = go.GetComponent<ProjectileSimple>(); if (ps && speedOverride >= 0f) ps.desiredForwardSpeed = speedOverride;
        }
    }
    public partial class ProjectileController : MonoBehaviour
    {
        static readonly List<ProjectileController> instances = new List<ProjectileController>();
        public static IReadOnlyList<ProjectileController> instancesList => instances;
        public GameObject owner, ghostPrefab;
        public AssetReferenceT<GameObject> ghostPrefabAddress;
        public bool allowPrediction = true;
        public float procCoefficient = 1f;
        public ProjectileGhostController ghost { get; private set; }
        public TeamIndex teamIndex => TeamComponent.GetObjectTeam(owner);
        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);
        void Start()
        {
            if (!ghostPrefab) return;
            var g = Instantiate(ghostPrefab, transform.position, transform.rotation);
            ghost = g.GetComponent<ProjectileGhostController>(); if (!ghost) ghost = g.AddComponent<ProjectileGhostController>();
            ghost.authorityTransform = transform;
        }
        void OnDestroy() { if (ghost) Destroy(ghost.gameObject); }
    }
    public partial class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;
        void Update()
        {
            if (!authorityTransform) { Destroy(gameObject); return; }
            transform.position = authorityTransform.position; transform.rotation = authorityTransform.rotation;
        }
    }
    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage, force; public bool crit; public DamageTypeCombo damageType; public DamageColorIndex damageColorIndex;
    }
    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5f;
        float stopwatch;
        void Start() { var rb = GetComponent<Rigidbody>(); if (rb) rb.velocity = transform.forward * desiredForwardSpeed; }
        void FixedUpdate() { stopwatch += Time.fixedDeltaTime; if (stopwatch >= lifetime) Destroy(gameObject); }
    }
    public partial class ApplyTorqueOnStart : MonoBehaviour { public Vector3 localTorque; public bool randomize; }

    static partial class ProjectileHits
    {
        static readonly Collider[] none = new Collider[0];
        static Collider[] Near(Vector3 c, float r)
        {
            var buf = new Collider[128];
            int n = Physics.OverlapSphereNonAlloc(c, r, buf, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            if (n == 0) return none;
            System.Array.Resize(ref buf, n); return buf;
        }
        // Enemy hurtboxes (of the owner's opponents, alive, not the owner) touching a box given by a transform's lossy scale.
        internal static List<HurtBox> InBox(Transform box, GameObject owner, TeamIndex team)
        {
            var s = box.lossyScale; var half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
            var c = box.position; var inv = Quaternion.Inverse(box.rotation); var list = new List<HurtBox>();
            foreach (var col in Near(c, half.magnitude))
            {
                var hb = col.GetComponent<HurtBox>(); if (!Valid(hb, owner, team)) continue;
                col.Shape(out var a, out var b, out float r);
                for (int k = 0; k <= 8; k++)
                {
                    var l = inv * (Vector3.Lerp(a, b, k / 8f) - c);
                    var q = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                    if ((l - q).sqrMagnitude <= r * r) { list.Add(hb); break; }
                }
            }
            return list;
        }
        internal static bool AnyInSphere(Vector3 c, float r, GameObject owner, TeamIndex team)
        {
            foreach (var col in Near(c, r)) if (Valid(col.GetComponent<HurtBox>(), owner, team)) return true;
            return false;
        }
        static bool Valid(HurtBox hb, GameObject owner, TeamIndex team) =>
            hb && hb.healthComponent && hb.healthComponent.alive && hb.healthComponent.gameObject != owner && FriendlyFireManager.ShouldSplashHitProceed(hb.healthComponent, team);
    }
    public partial class ProjectileOverlapAttack : MonoBehaviour
    {
        public float damageCoefficient = 1f, resetInterval = -1f, fireFrequency = 60f, overlapProcCoefficient = 1f, pushAwayForce;
        public GameObject impactEffect;
        public Vector3 forceVector;
        readonly List<HealthComponent> ignored = new List<HealthComponent>();
        float resetTimer;
        public void ResetOverlapAttack() => ignored.Clear();
        void FixedUpdate()
        {
            if (resetInterval > 0f && (resetTimer += Time.fixedDeltaTime) >= resetInterval) { resetTimer -= resetInterval; ResetOverlapAttack(); }
            var pd = GetComponent<ProjectileDamage>(); var pc = GetComponent<ProjectileController>(); if (!pd) return;
            var owner = pc ? pc.owner : null; var team = TeamComponent.GetObjectTeam(owner);
            var boxes = new List<Transform>(); var group = GetComponent<HitBoxGroup>();
            if (group && group.hitBoxes != null) foreach (var h in group.hitBoxes) if (h) boxes.Add(h.transform);
            if (boxes.Count == 0) { var t = transform.Find("Hitbox"); if (t) boxes.Add(t); }
            foreach (var box in boxes)
                foreach (var hb in ProjectileHits.InBox(box, owner, team))
                {
                    var hc = hb.healthComponent; if (ignored.Contains(hc)) continue;
                    ignored.Add(hc);
                    var at = hb.transform.position;
                    hc.TakeDamage(new DamageInfo
                    {
                        attacker = owner, inflictor = gameObject, damage = pd.damage * damageCoefficient, crit = pd.crit, procCoefficient = overlapProcCoefficient,
                        damageType = pd.damageType, damageColorIndex = pd.damageColorIndex, position = at, force = forceVector + (at - transform.position).normalized * pushAwayForce
                    });
                    if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = at }, true);
                }
        }
    }
    public partial class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius = 8f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, lifetime = 5f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject impactEffect;
        public bool destroyOnEnemy = true, destroyOnWorld = true;
        public Vector3 bonusBlastForce;
        float age; bool exploded;
        void FixedUpdate()
        {
            if (exploded) return;
            age += Time.fixedDeltaTime;
            var pc = GetComponent<ProjectileController>(); var owner = pc ? pc.owner : null;
            var sc = GetComponent<SphereCollider>(); var s = transform.lossyScale;
            float r = (sc ? sc.radius : 0.5f) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            if (age >= lifetime || (destroyOnWorld && transform.position.y <= 0f)
                || (destroyOnEnemy && ProjectileHits.AnyInSphere(transform.position, r, owner, TeamComponent.GetObjectTeam(owner)))) Detonate();
        }
        public void Detonate()
        {
            if (exploded) return;
            exploded = true;
            var pc = GetComponent<ProjectileController>(); var owner = pc ? pc.owner : null; var pd = GetComponent<ProjectileDamage>();
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            if (pd) new BlastAttack
            {
                attacker = owner, inflictor = gameObject, teamIndex = TeamComponent.GetObjectTeam(owner), position = transform.position, radius = blastRadius,
                baseDamage = pd.damage * blastDamageCoefficient, baseForce = pd.force, bonusForce = bonusBlastForce, crit = pd.crit,
                procCoefficient = blastProcCoefficient, damageType = pd.damageType, falloffModel = falloffModel, damageColorIndex = pd.damageColorIndex
            }.Fire();
            Destroy(gameObject);
        }
    }
}
