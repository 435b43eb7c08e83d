// Stand-in for the game Risk of Rain 2 (RoR2 core): bodies, health and damage, blasts, buffs, teams, items, effects,
// content catalogs, language table and the prefabs LegacyResourcesAPI hands out. Plain single-process server logic.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
namespace RoR2;
/// <summary>
/// Only these three teams exist here, whereas the game's TeamIndex also has Lunar, Void and a Count
/// member.
/// </summary>
public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster }
public enum HullClassification { Human }
public enum DamageColorIndex { Default }
public enum AttackerFiltering { Default, NeverHitSelf }
public enum ItemIndex { None = -1 }
public enum EquipmentIndex { None = -1 }
public enum KeyItemIndex { None = -1 }
public enum BuffIndex { None = -1 }
[Flags] public enum DamageType : uint { Generic = 0, SlowOnHit = 8, Stun1s = 32 }
[Flags] public enum DamageTypeExtended : uint { Generic = 0 }
[Flags] public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8 }
[Serializable] public partial struct DamageTypeCombo
{
    public DamageType damageType;
    /// <summary>
    /// Only damageType is kept; the extended type and damage source are dropped, whereas the game's
    /// DamageTypeCombo stores all three.
    /// </summary>
    public DamageTypeCombo(DamageType t, DamageTypeExtended e, DamageSource s) => damageType = t;
    public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(0, 0, DamageSource.Secondary);
    public static DamageTypeCombo GenericUtility => new DamageTypeCombo(0, 0, DamageSource.Utility);
}
public partial struct ProcChainMask { }
public partial class DotController : MonoBehaviour { public enum DotIndex { None = -1, Bleed } }
public partial struct LayerIndex
{
    public int intVal; public LayerMask mask => 1 << intVal;
    public static readonly LayerIndex world = new LayerIndex { intVal = 11 }, entityPrecise = new LayerIndex { intVal = 14 };
}
public static partial class Util
{
    public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
    public static bool CheckRoll(float percentChance) => percentChance > 0f && UnityEngine.Random.value * 100f < percentChance;
}
public partial class TeamComponent : MonoBehaviour
{
    public TeamIndex teamIndex = TeamIndex.None;
    public static TeamIndex GetObjectTeam(GameObject go) { var t = go ? go.GetComponent<TeamComponent>() : null; return t ? t.teamIndex : TeamIndex.None; }
}
public static partial class FriendlyFireManager
{
    public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeamIndex) => victim && TeamComponent.GetObjectTeam(victim.gameObject) != attackerTeamIndex;
}
// Hurtboxes of live bodies overlapping a sphere (entityPrecise layer), for blasts and projectiles.
static class HurtQuery
{
    internal static List<(Collider c, HurtBox h)> Near(Vector3 p, float r)
    {
        var buf = new Collider[128]; var l = new List<(Collider, HurtBox)>();
        int n = Physics.OverlapSphereNonAlloc(p, r, buf, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
        for (int i = 0; i < n; i++) { var h = buf[i].GetComponent<HurtBox>(); if (h && h.healthComponent && h.healthComponent.alive) l.Add((buf[i], h)); }
        return l;
    }
    internal static bool Foe(HurtBox h, GameObject owner, TeamIndex team) => h.healthComponent.gameObject != owner && FriendlyFireManager.ShouldSplashHitProceed(h.healthComponent, team);
}
public partial class SfxLocator : MonoBehaviour { public string deathSound, barkSound; }
public partial class DestroyOnTimer : MonoBehaviour
{
    public float duration = 1f; float age;
    void FixedUpdate() { if ((age += Time.fixedDeltaTime) >= duration) Destroy(gameObject); }
}
public partial class CharacterBody : MonoBehaviour
{
    static readonly List<CharacterBody> instances = new();
    public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instances;
    public string baseNameToken, subtitleNameToken; public Color bodyColor = Color.white; public Texture portraitIcon;
    public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseArmor, levelArmor, baseMaxShield, levelMaxShield,
        baseDamage, levelDamage, baseAttackSpeed = 1f, levelAttackSpeed, baseCrit, levelCrit, baseMoveSpeed, levelMoveSpeed,
        baseJumpPower, levelJumpPower, baseAcceleration, sprintingSpeedMultiplier = 1.45f;
    public int baseJumpCount = 1;
    public bool autoCalculateLevelStats, rootMotionInMainState, isChampion;
    public HullClassification hullClassification; public Transform aimOriginTransform;
    [SerializeField] float _level = 1f;
    public float level { get => _level; set { _level = value; RecalculateStats(); } }
    public float maxHealth { get; private set; } public float armor { get; private set; } public float damage { get; private set; }
    public float attackSpeed { get; private set; } public float crit { get; private set; } public float moveSpeed { get; private set; }
    public float acceleration { get; private set; }
    /// <summary>
    /// Fixed to true here; in the game it depends on which network peer has authority over the
    /// body.
    /// </summary>
    public bool hasEffectiveAuthority => true;
    public TeamComponent teamComponent => GetComponent<TeamComponent>();
    public HealthComponent healthComponent => GetComponent<HealthComponent>();
    public Inventory inventory => GetComponent<Inventory>();
    public ModelLocator modelLocator => GetComponent<ModelLocator>();
    public SkillLocator skillLocator => GetComponent<SkillLocator>();
    public InputBankTest inputBank => GetComponent<InputBankTest>();
    public Vector3 corePosition { get { var m = modelLocator ? modelLocator.modelTransform : null; var g = m ? m.GetComponent<HurtBoxGroup>() : null; return g && g.mainHurtBox ? g.mainHurtBox.transform.position : transform.position; } }
    readonly Dictionary<BuffIndex, int> buffs = new();
    readonly List<(BuffIndex index, float timer)> timedBuffs = new();
    public IEnumerable<BuffIndex> activeBuffsList => buffs.Where(kv => kv.Value > 0).Select(kv => kv.Key).ToList();
    public int GetBuffCount(BuffIndex i) => buffs.TryGetValue(i, out var n) ? n : 0;
    public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
    public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;
    public void SetBuffCount(BuffIndex i, int count)
    {
        if (i == BuffIndex.None || GetBuffCount(i) == count) return;
        buffs[i] = Mathf.Max(0, count);
        if (count <= 0) timedBuffs.RemoveAll(t => t.index == i);
        RecalculateStats();
    }
    public void AddBuff(BuffDef def) { if (def && BuffCatalog.GetBuffDef(def.buffIndex) is BuffDef d && (d.canStack || !HasBuff(d))) SetBuffCount(d.buffIndex, GetBuffCount(d) + 1); }
    void Dec(BuffIndex i) { int n = GetBuffCount(i); if (n > 0) SetBuffCount(i, n - 1); }
    public void RemoveBuff(BuffDef def) { if (def) Dec(def.buffIndex); }
    public void AddTimedBuff(BuffDef def, float duration)
    {
        if (!def || def.buffIndex == BuffIndex.None) return;
        int k = timedBuffs.FindIndex(t => t.index == def.buffIndex);
        if (!def.canStack && k >= 0) { timedBuffs[k] = (def.buffIndex, Mathf.Max(timedBuffs[k].timer, duration)); return; }
        AddBuff(def); timedBuffs.Add((def.buffIndex, duration));
    }
    /// <summary>
    /// Only level scaling and the RecalculateStatsAPI additions read below count here; the game's
    /// RecalculateStats also folds in items, shields and regeneration.
    /// </summary>
    public void RecalculateStats()
    {
        var a = new R2API.RecalculateStatsAPI.StatHookEventArgs();
        R2API.RecalculateStatsAPI.Invoke(this, a);
        float lv = level - 1f, oldMax = maxHealth;
        maxHealth = baseMaxHealth + levelMaxHealth * lv + a.baseHealthAdd;
        armor = baseArmor + levelArmor * lv + a.armorAdd;
        damage = (baseDamage + levelDamage * lv) * (1f + a.damageMultAdd);
        attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv) * (1f + a.attackSpeedMultAdd);
        crit = baseCrit + levelCrit * lv;
        moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv) * Mathf.Max(0f, 1f + a.moveSpeedMultAdd);
        acceleration = baseAcceleration;
        var hc = healthComponent;
        if (hc && hc.alive) hc.health = Mathf.Min(maxHealth, hc.health + Mathf.Max(0f, maxHealth - oldMax));
    }
    void Awake() { RecalculateStats(); var hc = healthComponent; if (hc) hc.health = maxHealth; }
    void OnEnable() => instances.Add(this);
    void OnDisable() => instances.Remove(this);
    void FixedUpdate()
    {
        for (int k = timedBuffs.Count - 1; k >= 0; k--)
        {
            if (k >= timedBuffs.Count) continue;
            var t = timedBuffs[k]; t.timer -= Time.fixedDeltaTime;
            if (t.timer > 0f) { timedBuffs[k] = t; continue; }
            timedBuffs.RemoveAt(k); Dec(t.index);
        }
    }
}
public partial class HealthComponent : MonoBehaviour
{
    public float health; public CharacterBody body => GetComponent<CharacterBody>();
    public float fullHealth => body ? body.maxHealth : health;
    public bool alive => health > 0f;
    public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
    {
        if (!alive || amount <= 0f) return 0f;
        float before = health; health = Mathf.Min(fullHealth, health + amount); return health - before;
    }
    /// <summary>
    /// Only health is lowered here, with no shield, barrier or other defensive check that the
    /// game's TakeDamage applies first.
    /// </summary>
    public void TakeDamage(DamageInfo di)
    {
        if (di == null || !alive) return;
        float dmg = di.damage * (di.crit ? 2f : 1f), ar = body ? body.armor : 0f;
        dmg *= ar >= 0f ? 100f / (100f + ar) : 2f - 100f / (100f - ar);
        health = Mathf.Max(0f, health - dmg);
        GlobalEventManager.RaiseDamageDealt(new DamageReport(di, this, dmg));
        if (health <= 0f) { var d = GetComponent<CharacterDeathBehavior>(); if (d) d.OnDeath(); }
    }
}
public partial class DamageInfo
{
    public float damage, procCoefficient = 1f; public bool crit; public GameObject attacker; public Vector3 position;
    public DamageTypeCombo damageType; public DotController.DotIndex dotIndex = DotController.DotIndex.None;
}
public partial class DamageReport
{
    public DamageInfo damageInfo; public CharacterBody victimBody, attackerBody;
    public GameObject attacker; public float damageDealt; public DotController.DotIndex dotType;
    public DamageReport(DamageInfo di, HealthComponent victim, float damageDealt)
    {
        damageInfo = di; victimBody = victim.body; attacker = di.attacker;
        attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null; this.damageDealt = damageDealt; dotType = di.dotIndex;
    }
}
public static partial class GlobalEventManager
{
    public static event Action<DamageReport> onServerDamageDealt;
    internal static void RaiseDamageDealt(DamageReport r) => onServerDamageDealt?.Invoke(r);
}
public partial class BlastAttack
{
    /// <summary>
    /// The game's enum also has a SweetSpot model, which this one does not offer.
    /// </summary>
    public enum FalloffModel { None, Linear }
    public GameObject attacker, inflictor; public TeamIndex teamIndex; public Vector3 position, bonusForce;
    public float radius, baseDamage, baseForce, procCoefficient = 1f; public bool crit;
    public DamageTypeCombo damageType; public FalloffModel falloffModel = FalloffModel.Linear;
    public DamageColorIndex damageColorIndex; public AttackerFiltering attackerFiltering;
    /// <summary>
    /// baseForce and bonusForce are never applied and nothing is returned, whereas the game's
    /// BlastAttack.Fire pushes its victims and returns a Result.
    /// </summary>
    public void Fire()
    {
        var hits = new List<(HealthComponent hc, Vector3 at)>();
        foreach (var (_, hb) in HurtQuery.Near(position, radius))
        {
            var hc = hb.healthComponent;
            if (hits.Any(h => h.hc == hc) || attackerFiltering == AttackerFiltering.NeverHitSelf && hc.gameObject == attacker || !FriendlyFireManager.ShouldSplashHitProceed(hc, teamIndex)) continue;
            hits.Add((hc, hb.transform.position));
        }
        foreach (var (hc, at) in hits)
            hc.TakeDamage(new()
            {
                attacker = attacker, crit = crit, procCoefficient = procCoefficient, damageType = damageType, position = at,
                damage = baseDamage * (falloffModel == FalloffModel.None ? 1f : Mathf.Clamp(1f - Vector3.Distance(at, position) / Mathf.Max(radius, 1e-4f), 0.25f, 1f))
            });
    }
}
public partial class BuffDef : ScriptableObject { public BuffIndex buffIndex = BuffIndex.None; public Color buffColor = Color.white; public bool canStack, isDebuff, isHidden; public Sprite iconSprite; }
public static partial class BuffCatalog
{
    static readonly List<BuffDef> defs = new();
    public static BuffDef GetBuffDef(BuffIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
    public static BuffIndex FindBuffIndex(string name) => (BuffIndex)defs.FindIndex(d => d.name == name);
    internal static bool Add(BuffDef d) { if (!d || defs.Contains(d)) return false; d.buffIndex = (BuffIndex)defs.Count; defs.Add(d); return true; }
}
public partial class ItemDef : ScriptableObject { }
public static partial class ItemCatalog
{
    static List<ItemDef> defs;
    /// <summary>
    /// A fixed list of four items, each indexed by its position, in place of the catalog the game
    /// fills from its content packs.
    /// </summary>
    static List<ItemDef> Defs => defs ??= new[] { "Syringe", "Hoof", "Bear", "CritGlasses" }.Select(n => { var d = ScriptableObject.CreateInstance<ItemDef>(); d.name = n; return d; }).ToList();
    public static ItemDef GetItemDef(ItemIndex i) => i >= 0 && (int)i < Defs.Count ? Defs[(int)i] : null;
    public static ItemIndex FindItemIndex(string name) => (ItemIndex)Defs.FindIndex(d => d.name == name);
}
public partial class Inventory : MonoBehaviour
{
    readonly Dictionary<ItemIndex, int> stacks = new();
    public List<ItemIndex> itemAcquisitionOrder { get; } = new();
    public event Action onInventoryChanged;
    public int GetItemCount(ItemIndex i) => stacks.TryGetValue(i, out var n) ? n : 0;
    public void GiveItem(ItemIndex i, int count = 1)
    {
        if (i == ItemIndex.None || count <= 0) return;
        if (GetItemCount(i) == 0) itemAcquisitionOrder.Add(i);
        stacks[i] = GetItemCount(i) + count; onInventoryChanged?.Invoke();
    }
}
public partial class SurvivorDef : ScriptableObject
{
    public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
    public Color primaryColor; public GameObject bodyPrefab, displayPrefab; public float desiredSortPosition;
}
public static partial class SurvivorCatalog { internal static readonly List<SurvivorDef> defs = new(); public static IEnumerable<SurvivorDef> allSurvivorDefs => defs; }
public static partial class BodyCatalog
{
    internal static readonly List<GameObject> prefabs = new();
    public static GameObject FindBodyPrefab(string bodyName) => prefabs.FirstOrDefault(p => p.name == bodyName);
}
public static partial class EntityStateCatalog
{
    public static EntityState InstantiateState(SerializableEntityStateType t) => t.stateType == null ? null : (EntityState)Activator.CreateInstance(t.stateType);
}
public static partial class ViewablesCatalog { public partial class Node { public Node(string name, bool isFolder, Node parent = null) { } } }
public partial class Language
{
    internal static readonly Dictionary<string, string> tokens = new();
    public static string GetString(string token) => token != null && tokens.TryGetValue(token, out var s) ? s : token;
}

public partial class EffectData { public Vector3 origin; public Quaternion rotation = Quaternion.identity; public float scale = 1f; }
public static partial class EffectManager
{
    public static readonly List<(GameObject prefab, EffectData data)> spawned = new();
    /// <summary>
    /// transmit is ignored and each effect is also recorded in spawned, whereas the game's
    /// EffectManager sends the effect to clients when transmit is true.
    /// </summary>
    public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
    {
        if (!effectPrefab || effectData == null) return;
        spawned.Add((effectPrefab, effectData));
        UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation).transform.localScale = Vector3.one * effectData.scale;
    }
}
public static partial class LegacyResourcesAPI
{
    static Dictionary<string, GameObject> prefabs;
    /// <summary>
    /// Serves only the prefabs Build creates and gives null for any other path, where the game
    /// loads assets from its resources.
    /// </summary>
    public static T Load<T>(string path) where T : UnityEngine.Object
    {
        if (prefabs == null) Build();
        return prefabs.TryGetValue(path, out var g) ? g as T : null;
    }
    static GameObject Child(GameObject parent, string name, float y = 0f, float x = 0f, float z = 0f)
    {
        var g = Engine.NewPrefab(name); g.transform.SetParent(parent.transform, false); g.transform.localPosition = new Vector3(x, y, z); return g;
    }
    static float F(string[] b, int i) => i < b.Length ? float.Parse(b[i], System.Globalization.CultureInfo.InvariantCulture) : 0f;
    static void Machine(GameObject g, string name, Type state)
    {
        var m = g.AddComponent<EntityStateMachine>(); m.customName = name; m.initialStateType = m.mainStateType = new SerializableEntityStateType(state);
    }
    static GenericSkill Skill(GameObject g, string name, string machine, float cooldown)
    {
        var d = ScriptableObject.CreateInstance<SkillDef>(); d.name = d.skillName = "Commando" + name;
        d.activationState = new SerializableEntityStateType(typeof(Idle)); d.activationStateMachineName = machine; d.baseRechargeInterval = cooldown;
        var f = ScriptableObject.CreateInstance<SkillFamily>(); f.variants = new[] { new SkillFamily.Variant { skillDef = d } };
        var s = g.AddComponent<GenericSkill>(); s._skillFamily = f; return s;
    }
    // A projectile prefab (and its ghost); parts adds its own components, then come ProjectileDamage and ProjectileController.
    static void Projectile(string path, string ghost, Action<GameObject> parts)
    {
        var g = Engine.NewPrefab(ghost); g.AddComponent<ProjectileGhostController>();
        var p = prefabs[path] = Engine.NewPrefab(path.Substring(path.LastIndexOf('/') + 1)); parts(p);
        p.AddComponent<ProjectileDamage>(); p.AddComponent<ProjectileController>().ghostPrefab = g;
    }
    static void Build()
    {
        prefabs = new();
        // CommandoBody: root sits on the ground (y = 0); model under ModelBase, hurtbox capsule 0..1.8 m.
        var body = Engine.NewPrefab("CommandoBody");
        var cb = body.AddComponent<CharacterBody>();
        cb.baseMaxHealth = 110f; cb.levelMaxHealth = 33f; cb.baseDamage = 12f; cb.levelDamage = 2.4f; cb.baseCrit = 1f; cb.baseMoveSpeed = 7f; cb.baseAcceleration = 80f;
        body.AddComponent<HealthComponent>(); body.AddComponent<TeamComponent>(); body.AddComponent<InputBankTest>(); body.AddComponent<Inventory>();
        var sl = body.AddComponent<SkillLocator>();
        sl.primary = Skill(body, "FirePistol", "Weapon", 0f); sl.secondary = Skill(body, "FireFMJ", "Weapon", 3f);
        sl.utility = Skill(body, "Roll", "Body", 4f); sl.special = Skill(body, "Barrage", "Weapon", 9f);
        Machine(body, "Body", typeof(GenericCharacterMain)); Machine(body, "Weapon", typeof(Idle));
        body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>(); body.AddComponent<CharacterMotor>();
        var dir = body.AddComponent<CharacterDirection>(); dir.turnSpeed = 720f;
        body.AddComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
        var ml = body.AddComponent<ModelLocator>();
        var ctp = body.AddComponent<CameraTargetParams>(); ctp.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
        body.AddComponent<SfxLocator>();
        cb.aimOriginTransform = Child(body, "AimOrigin", 1.4f).transform;
        var modelBase = Child(body, "ModelBase");
        var model = Child(modelBase, "mdlCommandoDualies");
        ml.modelTransform = model.transform; dir.targetTransform = modelBase.transform;
        // Bones "name y x z" (missing numbers are 0).
        model.AddComponent<ChildLocator>().transformPairs = ("Base,Pelvis .95,Stomach 1.1,Chest 1.3,Neck 1.48,Head 1.6,UpperArmL 1.4 -.25,UpperArmR 1.4 .25,HandL 1 -.45 .1,HandR 1 .45 .1," +
            "ThighL .85 -.15,ThighR .85 .15,CalfL .45 -.15,CalfR .45 .15,FootL .08 -.15 .05,FootR .08 .15 .05").Split(',').Select(b => b.Split(' ')).Select(b => new ChildLocator.NameTransformPair {
                name = b[0], transform = Child(model, b[0], F(b, 1), F(b, 2), F(b, 3)).transform }).ToArray();
        var cm = model.AddComponent<CharacterModel>(); cm.body = cb;
        cm.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
        cm.itemDisplayRuleSet.keyAssetRuleGroups = new[] { ("Syringe", "Chest", .1f, -.15f), ("Hoof", "CalfL", .2f, 0f), ("Bear", "Chest", .05f, .15f), ("CritGlasses", "Head", .05f, .12f) }.Select(r =>
            new ItemDisplayRuleSet.KeyAssetRuleGroup { keyAsset = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(r.Item1)), displayRuleGroup = new DisplayRuleGroup { rules = new[] {
                new ItemDisplayRule { followerPrefab = Engine.NewPrefab("Display" + r.Item1), childName = r.Item2, localPos = new Vector3(0f, r.Item3, r.Item4), localScale = Vector3.one * .3f } } } }).ToArray();
        var hurt = Child(model, "HurtBox", .9f); hurt.layer = LayerIndex.entityPrecise.intVal;
        var cap = hurt.AddComponent<CapsuleCollider>(); cap.radius = .5f; cap.height = 1.8f; cap.direction = 1;
        var hbg = model.AddComponent<HurtBoxGroup>(); var hb = hurt.AddComponent<HurtBox>();
        hb.healthComponent = body.GetComponent<HealthComponent>();
        hbg.hurtBoxes = new[] { hb }; hbg.mainHurtBox = hb;
        prefabs["Prefabs/CharacterBodies/CommandoBody"] = body;
        // Effects: plain objects that remove themselves after a second.
        foreach (var p in new[] { "OmniEffect/OmniImpactVFXSlash", "ImpactEffects/ExplosionVFX", "OmniEffect/OmniExplosionVFXQuick", "ImpactEffects/CharacterLandImpact" })
            (prefabs["Prefabs/Effects/" + p] = Engine.NewPrefab(p.Substring(p.IndexOf('/') + 1))).AddComponent<DestroyOnTimer>();
        // FMJ: a piercing bullet with an overlap hitbox. Commando grenade: falls under gravity and explodes on impact.
        Projectile("Prefabs/Projectiles/FMJ", "FMJGhost", p =>
        {
            p.AddComponent<MeshFilter>(); Child(p, "Hitbox").transform.localScale = new Vector3(1f, 1f, 2f); Child(p, "FMJTracer");
            var c = p.AddComponent<SphereCollider>(); c.radius = .3f; c.isTrigger = true; p.AddComponent<Rigidbody>().useGravity = false;
            var s = p.AddComponent<ProjectileSimple>(); s.desiredForwardSpeed = 120f; s.lifetime = 3f; p.AddComponent<ProjectileOverlapAttack>();
        });
        Projectile("Prefabs/Projectiles/CommandoGrenadeProjectile", "CommandoGrenadeGhost", p =>
        {
            Child(p, "GrenadeTrail"); Child(p, "Point Light"); p.AddComponent<ApplyTorqueOnStart>();
            p.AddComponent<SphereCollider>().radius = .4f; p.AddComponent<Rigidbody>().useGravity = true; p.AddComponent<ProjectileSimple>().desiredForwardSpeed = 40f;
            var e = p.AddComponent<ProjectileImpactExplosion>(); e.blastRadius = 11f; e.impactEffect = prefabs["Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick"];
        });
    }
}
