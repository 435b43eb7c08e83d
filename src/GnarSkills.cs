/*
 * Builds all eight skill definitions and puts the four small-form ones into the body's slots. The
 * four large-form ones are kept only in statics, from which GnarFormSync applies them as
 * overrides. Def fills in a single-stock SkillDef bound to an entity state type and registers both
 * with ContentAddition. Assign wraps one def in a single-variant family per slot.
 * GnarTransformSkillDef adds the full-rage gate to the transform.
 */
using EntityStates;
using GnarSurvivor.Data;
using GnarSurvivor.States;
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace GnarSurvivor
{
    static class GnarSkills
    {
        public static SkillDef MiniPrimary, MiniSecondary, MiniUtility, MiniSpecial;
        public static SkillDef MegaPrimary, MegaSecondary, MegaUtility, MegaSpecial;

        public static void Create(GameObject body)
        {
            // Create expects the body to carry a SkillLocator with all four slots, since it uses
            // them without checks.
            var locator = body.GetComponent<SkillLocator>();

            locator.passiveSkill = new SkillLocator.PassiveSkill
            {
                enabled = true,
                skillNameToken = "GNAR_PASSIVE_NAME",
                skillDescriptionToken = "GNAR_PASSIVE_DESC",
                keywordToken = "GNAR_KEYWORD_RAGE",
                icon = GnarAssets.GetIcon("icons/gnar_passive.png")
            };

            // attackSpeedRestock makes attack speed shorten the primaries' recharge.
            MiniPrimary = Def<GnarBoomerangThrow>("GnarBoomerang", "GNAR_PRIMARY_BOOMERANG", "Weapon", 1.1f, "icons/gnar_q.png",
                InterruptPriority.Any, attackSpeedRestock: true);
            MiniSecondary = Def<GnarHyper>("GnarHyper", "GNAR_SECONDARY_HYPER", "Weapon", 7f, "icons/gnar_w.png",
                InterruptPriority.Skill);
            MiniUtility = Def<GnarHop>("GnarHop", "GNAR_UTILITY_HOP", "Body", 5f, "icons/gnar_e.png",
                InterruptPriority.Skill);
            // Passing a GnarTransformSkillDef instance makes Def fill in that subclass, so the
            // rage gate applies. The short 0.5 second cooldown leaves rage as the real limit.
            MiniSpecial = Def<GnarTransform>("GnarTransform", "GNAR_SPECIAL_TRANSFORM", "Weapon", 0.5f, "icons/gnartransform.png",
                InterruptPriority.PrioritySkill, cancelSprint: true, def: ScriptableObject.CreateInstance<GnarTransformSkillDef>());

            MegaPrimary = Def<GnarBoulderToss>("GnarBoulder", "GNAR_PRIMARY_BOULDER", "Weapon", 1.6f, "icons/gnarbig_q.png",
                InterruptPriority.Any, attackSpeedRestock: true);
            MegaSecondary = Def<GnarWallop>("GnarWallop", "GNAR_SECONDARY_WALLOP", "Weapon", 5f, "icons/gnarbig_w.png",
                InterruptPriority.Skill);
            MegaUtility = Def<GnarCrunch>("GnarCrunch", "GNAR_UTILITY_CRUNCH", "Body", 7f, "icons/gnarbig_e.png",
                InterruptPriority.Skill);
            // Unlike the small-form transform, the roar does not cancel sprinting.
            MegaSpecial = Def<GnarRoar>("GnarRoar", "GNAR_SPECIAL_GNAR", "Weapon", 15f, "icons/gnarbig_r.png",
                InterruptPriority.PrioritySkill, cancelSprint: false);

            // Only small-form skills get families; the mega ones reach these slots only as
            // overrides.
            Assign(locator.primary, MiniPrimary, "Primary");
            Assign(locator.secondary, MiniSecondary, "Secondary");
            Assign(locator.utility, MiniUtility, "Utility");
            Assign(locator.special, MiniSpecial, "Special");
        }

        static SkillDef Def<TState>(string name, string tokenBase, string machine, float cooldown, string icon,
                                    InterruptPriority priority, bool attackSpeedRestock = false,
                                    bool cancelSprint = false, SkillDef def = null) where TState : EntityState
        {
            // Reuses a def passed in, so subclasses get the same setup.
            def = def ? def : ScriptableObject.CreateInstance<SkillDef>();
            def.skillName = name;
            def.name = name;
            def.skillNameToken = tokenBase + "_NAME";
            def.skillDescriptionToken = tokenBase + "_DESC";
            def.icon = GnarAssets.GetIcon(icon);
            def.activationState = new SerializableEntityStateType(typeof(TState));
            def.activationStateMachineName = machine;
            def.interruptPriority = priority;
            def.baseRechargeInterval = cooldown;
            def.baseMaxStock = 1;
            def.rechargeStock = 1;
            def.requiredStock = 1;
            def.stockToConsume = 1;
            // The cooldown starts when the skill activates, not when its state ends.
            def.beginSkillCooldownOnSkillEnd = false;
            def.cancelSprintingOnActivation = cancelSprint;
            def.canceledFromSprinting = false;
            def.isCombatSkill = true;
            // With mustKeyPress false, holding the key keeps reactivating the skill once it is
            // ready.
            def.mustKeyPress = false;
            def.attackSpeedBuffsRestockSpeed = attackSpeedRestock;
            def.keywordTokens = System.Array.Empty<string>();
            ContentAddition.AddSkillDef(def);
            // Registers the state type so the activation state can resolve; the out value is
            // discarded.
            ContentAddition.AddEntityState(typeof(TState), out _);
            return def;
        }

        static void Assign(GenericSkill slot, SkillDef def, string name)
        {
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = "GnarBody" + name + "Family";
            family.variants = new[]
            {
                new SkillFamily.Variant
                {
                    skillDef = def,
                    viewableNode = new ViewablesCatalog.Node(def.skillNameToken, false, null)
                }
            };
            family.defaultVariantIndex = 0;
            // Replaces the slot's family on the body directly.
            slot._skillFamily = family;
            ContentAddition.AddSkillFamily(family);
        }
    }

    // the transform needs full rage; until then the ult shows a tired icon
    public class GnarTransformSkillDef : SkillDef
    {
        public override bool CanExecute(GenericSkill skillSlot)
        {
            // Reads the rage buff count instead of the controller's rage, so the check also holds
            // on clients where the controller does nothing. Needs a count of at least MaxRage.
            return base.CanExecute(skillSlot) && skillSlot.characterBody
                && skillSlot.characterBody.GetBuffCount(GnarContent.RageBuff) >= GnarRageController.MaxRage;
        }

        /// <summary>
        /// Same check as CanExecute, so readiness shown on the HUD matches whether the skill can
        /// run.
        /// </summary>
        public override bool IsReady(GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot) && skillSlot.characterBody
                && skillSlot.characterBody.GetBuffCount(GnarContent.RageBuff) >= GnarRageController.MaxRage;
        }

        public override Sprite GetCurrentIcon(GenericSkill skillSlot)
        {
            if (skillSlot.characterBody && skillSlot.characterBody.GetBuffCount(GnarContent.RageBuff) >= GnarRageController.MaxRage)
                return icon;
            // Falls back to the normal icon when GetIcon returns null for the tired one.
            return GnarAssets.GetIcon("icons/gnartransformtired.png") ?? icon;
        }
    }
}
