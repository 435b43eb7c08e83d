// Stand-in for the game Risk of Rain 2 (RoR2.Skills and the skill slots): skill defs and families, GenericSkill
// with stock, cooldown and contextual overrides, SkillLocator, and the skill catalog.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public partial class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = new string[0];
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd, cancelSprintingOnActivation = true, canceledFromSprinting, isCombatSkill = true,
            mustKeyPress, attackSpeedBuffsRestockSpeed, fullRestockOnAssign = true;
        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual bool CanExecute(GenericSkill skillSlot) => skillSlot.stock >= requiredStock && StateMachineAccepts(skillSlot);
        public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;
        protected bool StateMachineAccepts(GenericSkill skillSlot)
        {
            var m = EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName);
            return m && m.CanInterruptState(interruptPriority);
        }
        public virtual void OnExecute(GenericSkill skillSlot)
        {
            var m = EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName);
            var state = EntityStateCatalog.InstantiateState(activationState);
            if (state is BaseSkillState bss) bss.activatorSkillSlot = skillSlot;
            if (m && state != null) m.SetInterruptState(state, interruptPriority);
            if (cancelSprintingOnActivation && skillSlot.characterBody) skillSlot.characterBody.isSprinting = false;
            skillSlot.DeductStock(stockToConsume);
        }
    }
    public partial class SkillFamily : ScriptableObject
    {
        [Serializable] public struct Variant { public SkillDef skillDef; public ViewablesCatalog.Node viewableNode; }
        public Variant[] variants = new Variant[0];
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants != null && defaultVariantIndex < variants.Length ? variants[defaultVariantIndex].skillDef : null;
    }
    public static partial class SkillCatalog
    {
        internal static readonly List<SkillDef> defs = new List<SkillDef>();
        internal static readonly List<SkillFamily> families = new List<SkillFamily>();
        public static IEnumerable<SkillDef> allSkillDefs => defs;
        public static IEnumerable<SkillFamily> allSkillFamilies => families;
        public static SkillDef FindSkillDef(string skillName) => defs.FirstOrDefault(d => d.skillName == skillName);
    }
}

namespace RoR2
{
    public partial class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }
        public SkillFamily _skillFamily;
        public string skillName;
        readonly List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();
        SkillDef assigned;
        int _stock;
        float rechargeStopwatch;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef skillDef
        {
            get
            {
                SkillDef best = baseSkill; var bestP = (SkillOverridePriority)(-1);
                foreach (var o in overrides) if (o.priority >= bestP) { best = o.def; bestP = o.priority; }
                return best;
            }
        }
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public int stock { get => _stock; set => _stock = Mathf.Clamp(value, 0, maxStock); }
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public float baseRechargeInterval => skillDef ? skillDef.baseRechargeInterval : 0f;
        float rate { get { var d = skillDef; var b = characterBody; return d && d.attackSpeedBuffsRestockSpeed && b ? Mathf.Max(0.01f, b.attackSpeed) : 1f; } }
        public float cooldownRemaining => _stock >= maxStock ? 0f : Mathf.Max(0f, baseRechargeInterval - rechargeStopwatch) / rate;
        public Sprite icon => skillDef ? skillDef.GetCurrentIcon(this) : null;
        public string skillNameToken => skillDef ? skillDef.skillNameToken : null;
        public string skillDescriptionToken => skillDef ? skillDef.skillDescriptionToken : null;
        public bool IsReady() => skillDef && skillDef.IsReady(this);
        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool ExecuteIfReady()
        {
            var d = skillDef;
            if (!d || !d.CanExecute(this)) return false;
            d.OnExecute(this); return true;
        }
        public void DeductStock(int count) => _stock = Mathf.Max(0, _stock - count);
        public void RunRecharge(float dt)
        {
            int max = maxStock;
            if (_stock >= max) { rechargeStopwatch = 0f; return; }
            rechargeStopwatch += dt;
            var d = skillDef; float iv = baseRechargeInterval;
            while (_stock < max && rechargeStopwatch >= iv) { _stock = Mathf.Min(max, _stock + Mathf.Max(1, d.rechargeStock)); rechargeStopwatch -= iv; }
            if (_stock >= max) rechargeStopwatch = 0f;
        }
        public void SetSkillOverride(object source, SkillDef def, SkillOverridePriority priority)
        {
            if (!def || overrides.Any(o => o.source == source && o.def == def && o.priority == priority)) return;
            overrides.Add((source, def, priority)); OnSkillMaybeChanged();
        }
        public void UnsetSkillOverride(object source, SkillDef def, SkillOverridePriority priority)
        {
            int k = overrides.FindIndex(o => o.source == source && o.def == def && o.priority == priority);
            if (k < 0) return;
            overrides.RemoveAt(k); OnSkillMaybeChanged();
        }
        void OnSkillMaybeChanged()
        {
            var d = skillDef; if (d == assigned) return;
            assigned = d; rechargeStopwatch = 0f;
            if (!d || d.fullRestockOnAssign) _stock = maxStock; else _stock = Mathf.Min(_stock, maxStock);
        }
        void Awake() { assigned = skillDef; _stock = maxStock; }
        void FixedUpdate() => RunRecharge(Time.fixedDeltaTime * rate);
    }
    public partial class SkillLocator : MonoBehaviour
    {
        [Serializable] public struct PassiveSkill { public bool enabled; public string skillNameToken, skillDescriptionToken, keywordToken; public Sprite icon; }
        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();
    }
}
