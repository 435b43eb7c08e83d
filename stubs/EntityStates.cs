// Stand-in for the game Risk of Rain 2 (EntityStates): states run by their machine (RoR2.EntityStateMachine), interrupt
// priorities, the character main, idle and death states (death turns the body's hurtbox colliders off).
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
namespace EntityStates;
public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Death }
[Serializable] public partial struct SerializableEntityStateType
{
    // Types by assembly-qualified name, so types of plug-ins loaded from a path resolve too.
    static readonly Dictionary<string, Type> known = new();
    [SerializeField] string _typeName;
    public SerializableEntityStateType(Type stateType) { _typeName = stateType?.AssemblyQualifiedName; if (stateType != null) known[_typeName] = stateType; }
    public Type stateType => string.IsNullOrEmpty(_typeName) ? null : known.TryGetValue(_typeName, out var t) ? t : known[_typeName] = Type.GetType(_typeName);
}
public partial class EntityState
{
    public EntityStateMachine outer; public float fixedAge;
    protected GameObject gameObject => outer ? outer.gameObject : null;
    protected Transform transform => outer ? outer.transform : null;
    T Get<T>() where T : Component => outer ? outer.GetComponent<T>() : null;
    protected CharacterBody characterBody => Get<CharacterBody>();
    protected CharacterMotor characterMotor => Get<CharacterMotor>();
    protected CharacterDirection characterDirection => Get<CharacterDirection>();
    protected InputBankTest inputBank => Get<InputBankTest>();
    /// <summary>
    /// Always true in this stub, unlike the game, where it is true only on the side that has
    /// authority over the object.
    /// </summary>
    protected bool isAuthority => true;
    public virtual void OnEnter() { } public virtual void OnExit() { }
    public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
    public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
    /// <summary>
    /// Only the character direction is turned, and duration and snap are ignored, whereas the game
    /// also puts the body into aim mode for that duration.
    /// </summary>
    protected void StartAimMode(Ray aimRay, float duration = 3f, bool snap = false) { if (characterDirection) characterDirection.forward = aimRay.direction; }
    protected Transform GetModelTransform() => Get<ModelLocator>()?.modelTransform;
    protected TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);
}
public partial class BaseState : EntityState
{
    protected float damageStat, attackSpeedStat = 1f, critStat;
    public override void OnEnter() { base.OnEnter(); var b = characterBody; if (b) { damageStat = b.damage; attackSpeedStat = b.attackSpeed; critStat = b.crit; } }
    protected bool RollCrit() => Util.CheckRoll(critStat);
}
public partial class BaseSkillState : BaseState { }
public partial class Idle : EntityState { }
public partial class GenericCharacterMain : BaseState
{
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        var input = inputBank; if (!input) return;
        if (characterMotor) characterMotor.moveDirection = input.moveVector;
        if (characterDirection) characterDirection.moveVector = input.moveVector;
    }
}
public partial class GenericCharacterDeath : BaseState
{
    public override void OnEnter()
    {
        base.OnEnter();
        if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        if (characterDirection) characterDirection.moveVector = Vector3.zero;
        // As the game does, the corpse's hurtboxes go off: no query finds it.
        var m = GetModelTransform(); var g = m ? m.GetComponent<HurtBoxGroup>() : null;
        if (g) foreach (var h in g.hurtBoxes) { var c = h ? h.GetComponent<Collider>() : null; if (c) c.enabled = false; }
        PlayDeathAnimation();
    }
    public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) { }
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
}
