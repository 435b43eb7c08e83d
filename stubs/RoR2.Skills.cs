// Stand-in for the game Risk of Rain 2 (RoR2.Skills): skill defs and families, and the skill catalog.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;
namespace RoR2.Skills;
public partial class SkillDef : ScriptableObject
{
    public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
    public string[] keywordTokens = new string[0]; public Sprite icon; public SerializableEntityStateType activationState;
    public InterruptPriority interruptPriority = InterruptPriority.Any; public float baseRechargeInterval = 1f;
    public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
    public bool beginSkillCooldownOnSkillEnd, cancelSprintingOnActivation = true, canceledFromSprinting, isCombatSkill = true, mustKeyPress, attackSpeedBuffsRestockSpeed;
    public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
    public virtual bool CanExecute(GenericSkill skillSlot) =>
        skillSlot.stock >= requiredStock && EntityStateMachine.FindByCustomName(skillSlot.gameObject, activationStateMachineName)?.CanInterruptState(interruptPriority) == true;
    public virtual Sprite GetCurrentIcon(GenericSkill skillSlot) => icon;
}
public partial class SkillFamily : ScriptableObject
{
    [Serializable] public struct Variant { public SkillDef skillDef; public ViewablesCatalog.Node viewableNode; }
    public Variant[] variants = new Variant[0]; public uint defaultVariantIndex;
}
public static partial class SkillCatalog
{
    internal static readonly List<SkillDef> defs = new(); internal static readonly List<SkillFamily> families = new();
    public static IEnumerable<SkillFamily> allSkillFamilies => families;
    public static SkillDef FindSkillDef(string skillName) => defs.FirstOrDefault(d => d.skillName == skillName);
}
