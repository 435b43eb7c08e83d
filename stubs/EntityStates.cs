// Stand-in for the game Risk of Rain 2 (EntityStates and RoR2.EntityStateMachine): states run from their machine's
// FixedUpdate/Update, deferred switches, interrupt priorities, the character main, idle and death states.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }
    [Serializable] public partial struct SerializableEntityStateType
    {
        static readonly Dictionary<string, Type> known = new Dictionary<string, Type>();
        [SerializeField] string _typeName;
        public SerializableEntityStateType(string typeName) { _typeName = typeName; }
        public SerializableEntityStateType(Type stateType) { _typeName = null; this.stateType = stateType; }
        public string typeName => _typeName;
        public Type stateType
        {
            get
            {
                if (string.IsNullOrEmpty(_typeName)) return null;
                if (!known.TryGetValue(_typeName, out var t)) known[_typeName] = t = Type.GetType(_typeName);
                return t;
            }
            set { _typeName = value?.AssemblyQualifiedName; if (value != null) known[_typeName] = value; }
        }
    }
    public partial class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;
        protected GameObject gameObject => outer ? outer.gameObject : null;
        protected Transform transform => outer ? outer.transform : null;
        T Get<T>() where T : Component => outer ? outer.GetComponent<T>() : null;
        protected CharacterBody characterBody => Get<CharacterBody>();
        protected CharacterMotor characterMotor => Get<CharacterMotor>();
        protected CharacterDirection characterDirection => Get<CharacterDirection>();
        protected InputBankTest inputBank => Get<InputBankTest>();
        protected SkillLocator skillLocator => Get<SkillLocator>();
        protected HealthComponent healthComponent => Get<HealthComponent>();
        protected ModelLocator modelLocator => Get<ModelLocator>();
        protected bool isAuthority => true;
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        protected void StartAimMode(Ray aimRay, float duration = 3f, bool snap = false) { if (characterDirection) characterDirection.forward = aimRay.direction; }
        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected TeamIndex GetTeam() => TeamComponent.GetObjectTeam(gameObject);
    }
    public partial class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat = 1f, critStat, moveSpeedStat;
        public override void OnEnter()
        {
            base.OnEnter();
            var b = characterBody;
            if (b) { damageStat = b.damage; attackSpeedStat = b.attackSpeed; critStat = b.crit; moveSpeedStat = b.moveSpeed; }
        }
        protected bool RollCrit() => Util.CheckRoll(critStat);
    }
    public partial class BaseSkillState : BaseState { public GenericSkill activatorSkillSlot; }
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
            PlayDeathAnimation();
        }
        public virtual void PlayDeathAnimation(float crossfadeDuration = 0.1f) { }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace RoR2
{
    using EntityStates;

    public partial class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;
        EntityState effectiveState => nextState ?? state;
        void Awake() { var s = EntityStateCatalog.InstantiateState(initialStateType); if (s != null) SetState(s); }
        void FixedUpdate() { if (nextState != null) SetState(nextState); state?.FixedUpdate(); }
        void Update() { if (nextState != null) SetState(nextState); state?.Update(); }
        void OnDestroy() { var s = state; state = null; s?.OnExit(); }
        public void SetState(EntityState newState)
        {
            nextState = null; newState.outer = this;
            state?.OnExit(); state = newState; newState.OnEnter();
        }
        public void SetNextState(EntityState newNextState) { if (newNextState == null) return; newNextState.outer = this; nextState = newNextState; }
        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));
        public bool IsInMainState() => effectiveState != null && effectiveState.GetType() == mainStateType.stateType;
        public bool CanInterruptState(InterruptPriority interruptPriority) =>
            effectiveState == null || IsInMainState() || effectiveState.GetMinimumInterruptPriority() <= interruptPriority;
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState); return true;
        }
        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (gameObject) foreach (var m in gameObject.GetComponents<EntityStateMachine>()) if (m.customName == customName) return m;
            return null;
        }
    }
}
