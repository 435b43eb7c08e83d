// Stand-in for the game Risk of Rain 2 (RoR2 core): bodies, health and damage, blasts, buffs, teams, items, effects,
// content catalogs, language table and the prefabs LegacyResourcesAPI hands out. Plain single-process server logic.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral, Player, Monster, Lunar, Void }
    public enum HullClassification { Human, Golem, BeetleQueen }
    public enum DamageColorIndex { Default }
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf, AlwaysHitSelf }
    public enum ItemIndex { None = -1 }
    public enum EquipmentIndex { None = -1 }
    public enum KeyItemIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    [Flags] public enum DamageType : uint { Generic = 0, SlowOnHit = 8, Stun1s = 32 }
    [Flags] public enum DamageTypeExtended : uint { Generic = 0 }
    [Flags] public enum DamageSource : uint { NoneSpecified = 0, Primary = 1, Secondary = 2, Utility = 4, Special = 8 }
    [Serializable] public partial struct DamageTypeCombo
    {
        public DamageType damageType; public DamageTypeExtended damageTypeExtended; public DamageSource damageSource;
        public DamageTypeCombo(DamageType t, DamageTypeExtended e, DamageSource s) { damageType = t; damageTypeExtended = e; damageSource = s; }
        public static DamageTypeCombo Generic => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public static DamageTypeCombo GenericPrimary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Primary);
        public static DamageTypeCombo GenericSecondary => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary);
        public static DamageTypeCombo GenericUtility => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Utility);
        public static DamageTypeCombo GenericSpecial => new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Special);
        public static implicit operator DamageTypeCombo(DamageType t) => new DamageTypeCombo(t, DamageTypeExtended.Generic, DamageSource.NoneSpecified);
        public override string ToString() => $"{damageType}/{damageSource}";
    }
    [Serializable] public partial struct ProcChainMask { public uint mask; }
    public partial class DotController : MonoBehaviour { public enum DotIndex { None = -1, Bleed } }
    public partial struct LayerIndex
    {
        public int intVal; public LayerIndex(int i) { intVal = i; }
        public LayerMask mask => (LayerMask)(1 << intVal);
        public static readonly LayerIndex defaultLayer = new LayerIndex(0), world = new LayerIndex(11), entityPrecise = new LayerIndex(14);
    }
    public static partial class Util
    {
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward) : Quaternion.identity;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward, Vector3 up) => forward.sqrMagnitude > 1e-8f ? Quaternion.LookRotation(forward, up) : Quaternion.identity;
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
    public partial class SfxLocator : MonoBehaviour { public string deathSound, barkSound; }
    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration = 1f; float age;
        void FixedUpdate() { age += Time.fixedDeltaTime; if (age >= duration) Destroy(gameObject); }
    }

    // ---- body and stats ----
    public partial class CharacterBody : MonoBehaviour
    {
        static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instances;
        public string baseNameToken, subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseArmor, levelArmor, baseMaxShield, levelMaxShield,
            baseDamage, levelDamage, baseAttackSpeed = 1f, levelAttackSpeed, baseCrit, levelCrit, baseMoveSpeed, levelMoveSpeed,
            baseJumpPower, levelJumpPower, baseAcceleration, sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public bool autoCalculateLevelStats, rootMotionInMainState, isChampion;
        public HullClassification hullClassification;
        public Transform aimOriginTransform;
        [SerializeField] float _level = 1f;
        public float level { get => _level; set { _level = value; RecalculateStats(); } }
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public bool hasEffectiveAuthority => true;
        public bool isSprinting;
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public Inventory inventory => GetComponent<Inventory>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public HurtBox mainHurtBox { get { var m = modelLocator ? modelLocator.modelTransform : null; var g = m ? m.GetComponent<HurtBoxGroup>() : null; return g ? g.mainHurtBox : null; } }
        public Vector3 corePosition { get { var h = mainHurtBox; return h ? h.transform.position : transform.position; } }
        public Vector3 footPosition => transform.position;

        readonly Dictionary<BuffIndex, int> buffs = new Dictionary<BuffIndex, int>();
        readonly List<(BuffIndex index, float timer)> timedBuffs = new List<(BuffIndex, float)>();
        public IEnumerable<BuffIndex> activeBuffsList => buffs.Where(kv => kv.Value > 0).Select(kv => kv.Key).ToList();
        public int GetBuffCount(BuffIndex i) => buffs.TryGetValue(i, out var n) ? n : 0;
        public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
        public bool HasBuff(BuffIndex i) => GetBuffCount(i) > 0;
        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;
        public void SetBuffCount(BuffIndex i, int count)
        {
            if (i == BuffIndex.None || GetBuffCount(i) == count) return;
            buffs[i] = Mathf.Max(0, count);
            if (count <= 0) timedBuffs.RemoveAll(t => t.index == i);
            RecalculateStats();
        }
        public void AddBuff(BuffIndex i) { var d = BuffCatalog.GetBuffDef(i); if (d && (d.canStack || GetBuffCount(i) == 0)) SetBuffCount(i, GetBuffCount(i) + 1); }
        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
        public void RemoveBuff(BuffIndex i) { if (GetBuffCount(i) > 0) SetBuffCount(i, GetBuffCount(i) - 1); }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }
        public void AddTimedBuff(BuffDef def, float duration)
        {
            if (!def || def.buffIndex == BuffIndex.None) return;
            int k = timedBuffs.FindIndex(t => t.index == def.buffIndex);
            if (!def.canStack && k >= 0) { timedBuffs[k] = (def.buffIndex, Mathf.Max(timedBuffs[k].timer, duration)); return; }
            AddBuff(def);
            timedBuffs.Add((def.buffIndex, duration));
        }
        public void AddTimedBuff(BuffIndex i, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(i), duration);

        public void RecalculateStats()
        {
            var a = new R2API.RecalculateStatsAPI.StatHookEventArgs();
            R2API.RecalculateStatsAPI.Invoke(this, a);
            float lv = level - 1f, oldMax = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * lv + a.baseHealthAdd;
            regen = baseRegen + levelRegen * lv;
            armor = baseArmor + levelArmor * lv + a.armorAdd;
            damage = (baseDamage + levelDamage * lv) * (1f + a.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * lv) * (1f + a.attackSpeedMultAdd);
            crit = baseCrit + levelCrit * lv;
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * lv) * Mathf.Max(0f, 1f + a.moveSpeedMultAdd);
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * lv;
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
                timedBuffs.RemoveAt(k); RemoveBuff(t.index);
            }
        }
    }

    public partial class HealthComponent : MonoBehaviour
    {
        public float health;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : health;
        public bool alive => health > 0f;
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float before = health; health = Mathf.Min(fullHealth, health + amount); return health - before;
        }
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
        public float damage, procCoefficient = 1f; public bool crit;
        public GameObject attacker, inflictor; public Vector3 position, force;
        public DamageTypeCombo damageType; public DamageColorIndex damageColorIndex; public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
    }
    public partial class DamageReport
    {
        public DamageInfo damageInfo; public HealthComponent victim; public CharacterBody victimBody, attackerBody;
        public GameObject attacker; public float damageDealt; public DotController.DotIndex dotType;
        public DamageReport(DamageInfo di, HealthComponent victim, float damageDealt)
        {
            damageInfo = di; this.victim = victim; victimBody = victim ? victim.body : null; attacker = di.attacker;
            attackerBody = di.attacker ? di.attacker.GetComponent<CharacterBody>() : null; this.damageDealt = damageDealt; dotType = di.dotIndex;
        }
    }
    public static partial class GlobalEventManager
    {
        public static event Action<DamageReport> onServerDamageDealt;
        internal static void RaiseDamageDealt(DamageReport r) => onServerDamageDealt?.Invoke(r);
    }
    public partial class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }
        public struct Result { public int hitCount; }
        public GameObject attacker, inflictor; public TeamIndex teamIndex; public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f; public bool crit;
        public DamageTypeCombo damageType; public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageColorIndex damageColorIndex; public AttackerFiltering attackerFiltering; public ProcChainMask procChainMask;
        public Result Fire()
        {
            var buf = new Collider[128];
            int n = Physics.OverlapSphereNonAlloc(position, radius, buf, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            var hits = new List<(HealthComponent hc, Vector3 at)>();
            for (int i = 0; i < n; i++)
            {
                var hb = buf[i] ? buf[i].GetComponent<HurtBox>() : null; var hc = hb ? hb.healthComponent : null;
                if (!hc || !hc.alive || hits.Any(h => h.hc == hc)) continue;
                if (attackerFiltering == AttackerFiltering.NeverHitSelf && attacker && hc.gameObject == attacker) continue;
                if (!FriendlyFireManager.ShouldSplashHitProceed(hc, teamIndex)) continue;
                hits.Add((hc, hb.transform.position));
            }
            foreach (var (hc, at) in hits)
            {
                float f = falloffModel == FalloffModel.None ? 1f : Mathf.Clamp(1f - Vector3.Distance(at, position) / Mathf.Max(radius, 1e-4f), 0.25f, 1f);
                hc.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * f, crit = crit, procCoefficient = procCoefficient,
                    damageType = damageType, damageColorIndex = damageColorIndex, position = at, procChainMask = procChainMask,
                    force = (at - position).normalized * baseForce + bonusForce
                });
            }
            return new Result { hitCount = hits.Count };
        }
    }

    // ---- buffs, items, catalogs, language ----
    public partial class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None; public Color buffColor = Color.white; public bool canStack, isDebuff, isHidden; public Sprite iconSprite;
    }
    public static partial class BuffCatalog
    {
        internal static readonly List<BuffDef> defs = new List<BuffDef>();
        public static BuffDef[] buffDefs => defs.ToArray();
        public static int buffCount => defs.Count;
        public static BuffDef GetBuffDef(BuffIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static BuffIndex FindBuffIndex(string name) { int i = defs.FindIndex(d => d.name == name); return i < 0 ? BuffIndex.None : (BuffIndex)i; }
        internal static bool Add(BuffDef d) { if (!d || defs.Contains(d)) return false; d.buffIndex = (BuffIndex)defs.Count; defs.Add(d); return true; }
    }
    public partial class ItemDef : ScriptableObject { public ItemIndex itemIndex = ItemIndex.None; public string nameToken; }
    public static partial class ItemCatalog
    {
        static List<ItemDef> defs;
        static List<ItemDef> Defs => defs ??= new[] { "Syringe", "Hoof", "Bear", "CritGlasses" }.Select((n, i) =>
            { var d = ScriptableObject.CreateInstance<ItemDef>(); d.name = n; d.itemIndex = (ItemIndex)i; d.nameToken = "ITEM_" + n.ToUpperInvariant() + "_NAME"; return d; }).ToList();
        public static int itemCount => Defs.Count;
        public static IEnumerable<ItemDef> allItemDefs => Defs;
        public static ItemDef GetItemDef(ItemIndex i) => i >= 0 && (int)i < Defs.Count ? Defs[(int)i] : null;
        public static ItemIndex FindItemIndex(string name) { int i = Defs.FindIndex(d => d.name == name); return i < 0 ? ItemIndex.None : (ItemIndex)i; }
    }
    public partial class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> stacks = new Dictionary<ItemIndex, int>();
        public List<ItemIndex> itemAcquisitionOrder { get; } = new List<ItemIndex>();
        public EquipmentIndex currentEquipmentIndex = EquipmentIndex.None;
        public event Action onInventoryChanged;
        public int GetItemCount(ItemIndex i) => stacks.TryGetValue(i, out var n) ? n : 0;
        public int GetItemCount(ItemDef d) => d ? GetItemCount(d.itemIndex) : 0;
        public void GiveItem(ItemIndex i, int count = 1)
        {
            if (i == ItemIndex.None || count <= 0) return;
            if (GetItemCount(i) == 0) itemAcquisitionOrder.Add(i);
            stacks[i] = GetItemCount(i) + count; onInventoryChanged?.Invoke();
        }
        public void GiveItem(ItemDef d, int count = 1) { if (d) GiveItem(d.itemIndex, count); }
        public void RemoveItem(ItemIndex i, int count = 1)
        {
            int n = Mathf.Max(0, GetItemCount(i) - count); if (n == GetItemCount(i)) return;
            stacks[i] = n; if (n == 0) itemAcquisitionOrder.Remove(i); onInventoryChanged?.Invoke();
        }
    }
    public partial class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public Color primaryColor; public GameObject bodyPrefab, displayPrefab; public float desiredSortPosition;
    }
    public static partial class SurvivorCatalog
    {
        internal static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        public static IEnumerable<SurvivorDef> allSurvivorDefs => defs;
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => defs.FirstOrDefault(d => d.bodyPrefab == body);
    }
    public static partial class BodyCatalog
    {
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        public static IEnumerable<GameObject> allBodyPrefabs => prefabs;
        public static GameObject FindBodyPrefab(string bodyName) => prefabs.FirstOrDefault(p => p.name == bodyName);
    }
    public static partial class ProjectileCatalog
    {
        internal static readonly List<GameObject> prefabs = new List<GameObject>();
        public static int projectilePrefabCount => prefabs.Count;
        public static GameObject GetProjectilePrefab(int i) => i >= 0 && i < prefabs.Count ? prefabs[i] : null;
    }
    public static partial class EntityStateCatalog
    {
        internal static readonly HashSet<Type> states = new HashSet<Type>();
        public static bool IsRegistered(Type t) => states.Contains(t);
        public static EntityState InstantiateState(SerializableEntityStateType t) => t.stateType == null ? null : (EntityState)Activator.CreateInstance(t.stateType);
    }
    public static partial class ViewablesCatalog
    {
        public partial class Node
        {
            public readonly string name; public readonly bool isFolder; public Node parent;
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.isFolder = isFolder; this.parent = parent; }
        }
    }
    public partial class Language
    {
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static string GetString(string token) => token != null && tokens.TryGetValue(token, out var s) ? s : token;
        public static bool TokenIsRegistered(string token) => token != null && tokens.ContainsKey(token);
    }

    // ---- effects and legacy resources ----
    public partial class EffectData { public Vector3 origin; public Quaternion rotation = Quaternion.identity; public float scale = 1f; public Color32 color; }
    public static partial class EffectManager
    {
        public static readonly List<(GameObject prefab, EffectData data)> spawned = new List<(GameObject, EffectData)>();
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null) return;
            spawned.Add((effectPrefab, effectData));
            var go = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            go.transform.localScale = Vector3.one * effectData.scale;
        }
    }
    public static partial class LegacyResourcesAPI
    {
        static Dictionary<string, GameObject> prefabs;
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            if (prefabs == null) { prefabs = new Dictionary<string, GameObject>(); Build(); }
            return prefabs.TryGetValue(path, out var g) ? g as T : null;
        }
        static GameObject Child(GameObject parent, string name, Vector3 localPos)
        {
            var g = Engine.NewPrefab(name); g.transform.SetParent(parent.transform, false); g.transform.localPosition = localPos; return g;
        }
        static void Machine(GameObject g, string name, Type initial, Type main)
        {
            var m = g.AddComponent<EntityStateMachine>(); m.customName = name;
            m.initialStateType = new SerializableEntityStateType(initial); m.mainStateType = new SerializableEntityStateType(main);
        }
        static GenericSkill Skill(GameObject g, string name, string machine, float cooldown)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = "Commando" + name; def.skillNameToken = "COMMANDO_" + name.ToUpperInvariant() + "_NAME";
            def.activationState = new SerializableEntityStateType(typeof(Idle)); def.activationStateMachineName = machine; def.baseRechargeInterval = cooldown;
            var fam = ScriptableObject.CreateInstance<SkillFamily>(); fam.name = "CommandoBody" + name + "Family";
            fam.variants = new[] { new SkillFamily.Variant { skillDef = def, viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false) } };
            var s = g.AddComponent<GenericSkill>(); s._skillFamily = fam; s.skillName = name; return s;
        }
        static void Build()
        {
            // CommandoBody: root sits on the ground (y = 0); model under ModelBase, hurtbox capsule 0..1.8 m.
            var body = Engine.NewPrefab("CommandoBody");
            var cb = body.AddComponent<CharacterBody>();
            cb.baseNameToken = "COMMANDO_BODY_NAME"; cb.subtitleNameToken = "COMMANDO_BODY_SUBTITLE";
            cb.baseMaxHealth = 110f; cb.levelMaxHealth = 33f; cb.baseRegen = 1f; cb.levelRegen = 0.2f; cb.baseDamage = 12f; cb.levelDamage = 2.4f;
            cb.baseAttackSpeed = 1f; cb.baseCrit = 1f; cb.baseMoveSpeed = 7f; cb.baseAcceleration = 80f; cb.baseJumpPower = 15f; cb.autoCalculateLevelStats = true;
            body.AddComponent<HealthComponent>(); body.AddComponent<TeamComponent>(); body.AddComponent<InputBankTest>(); body.AddComponent<Inventory>();
            var sl = body.AddComponent<SkillLocator>();
            sl.primary = Skill(body, "FirePistol", "Weapon", 0f); sl.secondary = Skill(body, "FireFMJ", "Weapon", 3f);
            sl.utility = Skill(body, "Roll", "Body", 4f); sl.special = Skill(body, "Barrage", "Weapon", 9f);
            Machine(body, "Body", typeof(GenericCharacterMain), typeof(GenericCharacterMain));
            Machine(body, "Weapon", typeof(Idle), typeof(Idle));
            body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            var motor = body.AddComponent<CharacterMotor>(); motor.mass = 100f;
            var dir = body.AddComponent<CharacterDirection>(); dir.turnSpeed = 720f;
            body.AddComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            var ml = body.AddComponent<ModelLocator>();
            var ctp = body.AddComponent<CameraTargetParams>();
            var ccp = ScriptableObject.CreateInstance<CharacterCameraParams>(); ccp.name = "ccpStandard"; ccp.data = CharacterCameraParamsData.basic; ctp.cameraParams = ccp;
            var sfx = body.AddComponent<SfxLocator>(); sfx.deathSound = "Play_commando_death"; sfx.barkSound = "Play_commando_bark";
            cb.aimOriginTransform = Child(body, "AimOrigin", new Vector3(0f, 1.4f, 0f)).transform;
            ctp.cameraPivotTransform = body.transform;
            var modelBase = Child(body, "ModelBase", Vector3.zero);
            var model = Child(modelBase, "mdlCommandoDualies", Vector3.zero);
            ml.modelTransform = model.transform; ml.modelBaseTransform = modelBase.transform; dir.targetTransform = modelBase.transform;
            var bones = new (string, Vector3)[] {
                ("Base", Vector3.zero), ("Pelvis", new Vector3(0f, 0.95f, 0f)), ("Stomach", new Vector3(0f, 1.1f, 0f)), ("Chest", new Vector3(0f, 1.3f, 0f)),
                ("Neck", new Vector3(0f, 1.48f, 0f)), ("Head", new Vector3(0f, 1.6f, 0f)), ("UpperArmL", new Vector3(-0.25f, 1.4f, 0f)), ("UpperArmR", new Vector3(0.25f, 1.4f, 0f)),
                ("HandL", new Vector3(-0.45f, 1.0f, 0.1f)), ("HandR", new Vector3(0.45f, 1.0f, 0.1f)), ("ThighL", new Vector3(-0.15f, 0.85f, 0f)), ("ThighR", new Vector3(0.15f, 0.85f, 0f)),
                ("CalfL", new Vector3(-0.15f, 0.45f, 0f)), ("CalfR", new Vector3(0.15f, 0.45f, 0f)), ("FootL", new Vector3(-0.15f, 0.08f, 0.05f)), ("FootR", new Vector3(0.15f, 0.08f, 0.05f)) };
            var cl = model.AddComponent<ChildLocator>();
            cl.transformPairs = bones.Select(b => new ChildLocator.NameTransformPair { name = b.Item1, transform = Child(model, b.Item1, b.Item2).transform }).ToArray();
            var cm = model.AddComponent<CharacterModel>(); cm.body = cb; cm.autoPopulateLightInfos = true;
            cm.temporaryOverlays = new List<TemporaryOverlayInstance>(); cm.baseRendererInfos = new CharacterModel.RendererInfo[0];
            var idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>(); idrs.name = "idrsCommando"; cm.itemDisplayRuleSet = idrs;
            idrs.keyAssetRuleGroups = new[] { ("Syringe", "Chest", new Vector3(0f, 0.1f, -0.15f)), ("Hoof", "CalfL", new Vector3(0f, 0.2f, 0f)),
                ("Bear", "Chest", new Vector3(0f, 0.05f, 0.15f)), ("CritGlasses", "Head", new Vector3(0f, 0.05f, 0.12f)) }.Select(r =>
                new ItemDisplayRuleSet.KeyAssetRuleGroup { keyAsset = ItemCatalog.GetItemDef(ItemCatalog.FindItemIndex(r.Item1)), displayRuleGroup = new DisplayRuleGroup { rules = new[] {
                    new ItemDisplayRule { ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = Engine.NewPrefab("Display" + r.Item1), childName = r.Item2,
                        localPos = r.Item3, localAngles = Vector3.zero, localScale = Vector3.one * 0.3f } } } }).ToArray();
            var skin = ScriptableObject.CreateInstance<SkinDef>(); skin.name = "skinCommandoDefault"; skin.nameToken = "DEFAULT_SKIN"; skin.rootObject = model;
            model.AddComponent<ModelSkinController>().skins = new[] { skin };
            var hurt = Child(model, "HurtBox", new Vector3(0f, 0.9f, 0f)); hurt.layer = LayerIndex.entityPrecise.intVal;
            var cap = hurt.AddComponent<CapsuleCollider>(); cap.radius = 0.5f; cap.height = 1.8f; cap.direction = 1;
            var hbg = model.AddComponent<HurtBoxGroup>(); var hb = hurt.AddComponent<HurtBox>();
            hb.healthComponent = body.GetComponent<HealthComponent>(); hb.isBullseye = true; hb.hurtBoxGroup = hbg; hb.indexInGroup = 0;
            hbg.hurtBoxes = new[] { hb }; hbg.mainHurtBox = hb; hbg.bullseyeCount = 1;
            prefabs["Prefabs/CharacterBodies/CommandoBody"] = body;

            // Effects: plain objects that remove themselves after a second.
            foreach (var p in new[] { "Prefabs/Effects/OmniEffect/OmniImpactVFXSlash", "Prefabs/Effects/ImpactEffects/ExplosionVFX",
                "Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick", "Prefabs/Effects/ImpactEffects/CharacterLandImpact" })
            { var e = Engine.NewPrefab(p.Substring(p.LastIndexOf('/') + 1)); e.AddComponent<DestroyOnTimer>().duration = 1f; prefabs[p] = e; }

            // FMJ: a piercing bullet with an overlap hitbox.
            var fmjGhost = Engine.NewPrefab("FMJGhost"); fmjGhost.AddComponent<ProjectileGhostController>();
            var fmj = Engine.NewPrefab("FMJ");
            fmj.AddComponent<MeshFilter>();
            var hitbox = Child(fmj, "Hitbox", Vector3.zero); hitbox.transform.localScale = new Vector3(1f, 1f, 2f);
            Child(fmj, "FMJTracer", Vector3.zero);
            fmj.AddComponent<HitBoxGroup>().hitBoxes = new[] { hitbox.AddComponent<HitBox>() };
            var fsc = fmj.AddComponent<SphereCollider>(); fsc.radius = 0.3f; fsc.isTrigger = true;
            var frb = fmj.AddComponent<Rigidbody>(); frb.useGravity = false; frb.isKinematic = false;
            var fps = fmj.AddComponent<ProjectileSimple>(); fps.desiredForwardSpeed = 120f; fps.lifetime = 3f;
            fmj.AddComponent<ProjectileOverlapAttack>();
            fmj.AddComponent<ProjectileDamage>();
            fmj.AddComponent<ProjectileController>().ghostPrefab = fmjGhost;
            prefabs["Prefabs/Projectiles/FMJ"] = fmj;

            // Commando grenade: falls under gravity and explodes on impact.
            var gGhost = Engine.NewPrefab("CommandoGrenadeGhost"); gGhost.AddComponent<ProjectileGhostController>();
            var gren = Engine.NewPrefab("CommandoGrenadeProjectile");
            Child(gren, "GrenadeTrail", Vector3.zero); Child(gren, "Point Light", Vector3.zero);
            gren.AddComponent<ApplyTorqueOnStart>().localTorque = new Vector3(100f, 0f, 0f);
            var gsc = gren.AddComponent<SphereCollider>(); gsc.radius = 0.4f;
            gren.AddComponent<Rigidbody>().useGravity = true;
            var gps = gren.AddComponent<ProjectileSimple>(); gps.desiredForwardSpeed = 40f; gps.lifetime = 5f;
            var gie = gren.AddComponent<ProjectileImpactExplosion>(); gie.blastRadius = 11f; gie.lifetime = 5f; gie.impactEffect = prefabs["Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick"];
            gren.AddComponent<ProjectileDamage>();
            gren.AddComponent<ProjectileController>().ghostPrefab = gGhost;
            prefabs["Prefabs/Projectiles/CommandoGrenadeProjectile"] = gren;
        }
    }
}

namespace RoR2.Networking { public partial class NetworkManagerSystem { } }
