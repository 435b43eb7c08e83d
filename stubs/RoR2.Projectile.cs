// Stand-in for the game Risk of Rain 2 (RoR2.Projectile): firing projectiles, ghosts that follow them, straight flight
// with a lifetime, overlap hitboxes and impact explosions, checked against hurtboxes on the entityPrecise layer.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
namespace RoR2.Projectile;
public partial class ProjectileManager
{
    public static ProjectileManager instance { get; } = new();
    public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit)
    {
        // The force argument is ignored and the copy is only instantiated locally, whereas the
        // game's ProjectileManager also sets ProjectileDamage.force and spawns the projectile over
        // the network.
        if (!prefab) return;
        var go = Object.Instantiate(prefab, position, rotation);
        var pc = go.GetComponent<ProjectileController>(); if (pc) pc.owner = owner;
        var pd = go.GetComponent<ProjectileDamage>(); if (pd) { pd.damage = damage; pd.crit = crit; }
    }
}
public partial class ProjectileController : MonoBehaviour
{
    static readonly List<ProjectileController> instances = new();
    public static IReadOnlyList<ProjectileController> instancesList => instances;
    public GameObject owner, ghostPrefab; public AssetReferenceT<GameObject> ghostPrefabAddress; public bool allowPrediction = true;
    public ProjectileGhostController ghost { get; private set; }
    void OnEnable() => instances.Add(this);
    void OnDisable() => instances.Remove(this);
    void Start()
    {
        if (!ghostPrefab) return;
        var g = Instantiate(ghostPrefab, transform.position, transform.rotation);
        (ghost = g.GetComponent<ProjectileGhostController>() ?? g.AddComponent<ProjectileGhostController>()).authorityTransform = transform;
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
public partial class ProjectileDamage : MonoBehaviour { public float damage; public bool crit; public DamageTypeCombo damageType; }
public partial class ProjectileSimple : MonoBehaviour
{
    public float desiredForwardSpeed, lifetime = 5f; float stopwatch;
    void Start() { var rb = GetComponent<Rigidbody>(); if (rb) rb.velocity = transform.forward * desiredForwardSpeed; }
    void FixedUpdate() { if ((stopwatch += Time.fixedDeltaTime) >= lifetime) Destroy(gameObject); }
}
public partial class ApplyTorqueOnStart : MonoBehaviour { }
public partial class ProjectileOverlapAttack : MonoBehaviour
{
    public float damageCoefficient = 1f, resetInterval = -1f, fireFrequency = 60f, overlapProcCoefficient = 1f, pushAwayForce;
    public GameObject impactEffect; public Vector3 forceVector;
    readonly List<HealthComponent> ignored = new(); float resetTimer;
    public void ResetOverlapAttack() => ignored.Clear();
    // Hits each enemy hurtbox touching the "Hitbox" child (a box of its lossy scale) once until reset.
    void FixedUpdate()
    {
        if (resetInterval > 0f && (resetTimer += Time.fixedDeltaTime) >= resetInterval) { resetTimer -= resetInterval; ResetOverlapAttack(); }
        var pd = GetComponent<ProjectileDamage>(); var pc = GetComponent<ProjectileController>(); var box = transform.Find("Hitbox"); if (!pd || !box) return;
        var owner = pc ? pc.owner : null; var team = TeamComponent.GetObjectTeam(owner);
        var s = box.lossyScale; var half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
        var c = box.position; var inv = Quaternion.Inverse(box.rotation);
        foreach (var (col, hb) in HurtQuery.Near(c, half.magnitude).Where(x => HurtQuery.Foe(x.h, owner, team)).ToList())
        {
            col.Shape(out var a, out var b, out float r);
            if (!Enumerable.Range(0, 9).Any(k =>
            {
                var l = inv * (Vector3.Lerp(a, b, k / 8f) - c);
                return (l - new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z))).sqrMagnitude <= r * r;
            })) continue;
            var hc = hb.healthComponent; if (ignored.Contains(hc)) continue;
            ignored.Add(hc);
            var at = hb.transform.position;
            // No force is applied here: forceVector and pushAwayForce are read nowhere, while the
            // game's ProjectileOverlapAttack passes them to its attack as push force.
            hc.TakeDamage(new()
            {
                attacker = owner, damage = pd.damage * damageCoefficient, crit = pd.crit, procCoefficient = overlapProcCoefficient,
                damageType = pd.damageType, position = at
            });
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new() { origin = at }, true);
        }
    }
}
public partial class ProjectileImpactExplosion : MonoBehaviour
{
    public float blastRadius = 8f, blastDamageCoefficient = 1f, blastProcCoefficient = 1f, lifetime = 5f;
    public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear; public GameObject impactEffect;
    public bool destroyOnEnemy = true, destroyOnWorld = true; public Vector3 bonusBlastForce; float age; bool exploded;
    // Explodes once: at the end of its lifetime, on the ground, or touching an enemy hurtbox (sphere collider radius).
    void FixedUpdate()
    {
        if (exploded) return;
        age += Time.fixedDeltaTime;
        var pc = GetComponent<ProjectileController>(); var owner = pc ? pc.owner : null; var team = TeamComponent.GetObjectTeam(owner);
        var sc = GetComponent<SphereCollider>(); var s = transform.lossyScale;
        float r = (sc ? sc.radius : 0.5f) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        if (!(age >= lifetime || destroyOnWorld && transform.position.y <= 0f || destroyOnEnemy && HurtQuery.Near(transform.position, r).Any(x => HurtQuery.Foe(x.h, owner, team)))) return;
        exploded = true;
        var pd = GetComponent<ProjectileDamage>();
        if (impactEffect) EffectManager.SpawnEffect(impactEffect, new() { origin = transform.position, scale = blastRadius }, true);
        // bonusBlastForce is not handed to the blast here, whereas the game's
        // ProjectileImpactExplosion sets it as the BlastAttack's bonusForce.
        if (pd) new BlastAttack
        {
            attacker = owner, teamIndex = team, position = transform.position, radius = blastRadius, baseDamage = pd.damage * blastDamageCoefficient,
            crit = pd.crit, procCoefficient = blastProcCoefficient, damageType = pd.damageType, falloffModel = falloffModel
        }.Fire();
        Destroy(gameObject);
    }
}
