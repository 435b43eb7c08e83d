// Stand-in for the game Risk of Rain 2 (RoR2 character parts): motor on the flat ground plane, direction, input,
// model/skins/item displays, hurtboxes, camera params, death, the entity state machine and the skill slots
// (GenericSkill with stock, cooldown and contextual overrides; SkillLocator).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using HG.BlendableTypes;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Rendering;
namespace RoR2;
public partial class CharacterMotor : MonoBehaviour
{
    public Vector3 velocity, moveDirection;
    public bool isGrounded { get; private set; }
    public KinematicCharacterController.KinematicCharacterMotor Motor => GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
    void Awake() => isGrounded = transform.position.y <= 1e-3f;
    /// <summary>
    /// Moves the body in an empty world where y = 0 is the ground and there are no colliders,
    /// whereas the game's motor moves through KinematicCharacterController against the level
    /// geometry.
    /// </summary>
    void FixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        var m = Motor; bool unground = m && m.mustUnground; if (m) m.mustUnground = false;
        if (unground || velocity.y > 0f) isGrounded = false;
        if (isGrounded)
        {
            var body = GetComponent<CharacterBody>();
            var dir = new Vector3(moveDirection.x, 0f, moveDirection.z); if (dir.sqrMagnitude > 1f) dir = dir.normalized;
            var target = dir * (body ? body.moveSpeed : 0f); var h = new Vector3(velocity.x, 0f, velocity.z);
            var d = target - h; float step = (body ? body.acceleration : 80f) * dt;
            velocity = d.magnitude <= step ? target : h + d.normalized * step;
        }
        else velocity += Physics.gravity * dt;
        var p = transform.position + velocity * dt;
        if (!unground && p.y <= 0f && velocity.y <= 0f) { p.y = 0f; velocity.y = 0f; isGrounded = true; }
        transform.position = p;
    }
}
public partial class RootMotionAccumulator : MonoBehaviour { }
public partial class CharacterDirection : MonoBehaviour
{
    public Transform targetTransform, overrideAnimatorForwardTransform; public RootMotionAccumulator rootMotionAccumulator; public Animator modelAnimator;
    public bool driveFromRootRotation; public float turnSpeed = 360f, yaw; public Vector3 moveVector;
    static float YawOf(Vector3 v) => Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
    /// <summary>
    /// Only a setter here, unlike the game's CharacterDirection, whose forward can also be read.
    /// </summary>
    public Vector3 forward { set { if (value.x * value.x + value.z * value.z > 1e-6f) { yaw = YawOf(value); Apply(); } } }
    void Apply() { if (targetTransform) targetTransform.rotation = Quaternion.Euler(0f, yaw, 0f); }
    void Update()
    {
        if (moveVector.x * moveVector.x + moveVector.z * moveVector.z < 1e-6f) return;
        float delta = ((YawOf(moveVector) - yaw) % 360f + 540f) % 360f - 180f, step = turnSpeed * Time.deltaTime;
        yaw += Mathf.Clamp(delta, -step, step); Apply();
    }
}
public partial class InputBankTest : MonoBehaviour
{
    public Vector3 moveVector;
    Vector3 aim = Vector3.forward;
    public Vector3 aimDirection { get => aim; set { if (value.sqrMagnitude > 1e-8f) aim = value.normalized; } }
    public Vector3 aimOrigin { get { var b = GetComponent<CharacterBody>(); return b && b.aimOriginTransform ? b.aimOriginTransform.position : transform.position; } }
    public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
}
public partial class ModelLocator : MonoBehaviour { public Transform modelTransform, modelBaseTransform; public bool dontDetatchFromParent, normalizeToFloor; }
public partial class SkinDefParams : ScriptableObject { public struct GameObjectActivation { } public struct MeshReplacement { } public struct ProjectileGhostReplacement { } public struct MinionSkinReplacement { } }
public partial class SkinDef : ScriptableObject { public Sprite icon; }
public partial class ModelSkinController : MonoBehaviour
{
    public SkinDef[] skins = new SkinDef[0]; public int currentSkinIndex = -1; public event Action<int> onSkinApplied;
    void Start() { if (currentSkinIndex < 0 && skins != null && skins.Length > 0) ApplySkin(0); }
    public void ApplySkin(int skinIndex)
    {
        if (skins == null || skinIndex < 0 || skinIndex >= skins.Length) return;
        // Only the index is recorded and onSkinApplied raised, so unlike the game the SkinDef's
        // materials, meshes and object activations are never applied to the model.
        currentSkinIndex = skinIndex; onSkinApplied?.Invoke(skinIndex);
    }
}
public partial class TemporaryOverlayInstance { }
public enum ItemDisplayRuleType { ParentedPrefab }
[Serializable] public partial struct ItemDisplayRule { public ItemDisplayRuleType ruleType; public GameObject followerPrefab; public string childName; public Vector3 localPos, localAngles, localScale; }
[Serializable] public partial struct DisplayRuleGroup { public ItemDisplayRule[] rules; }
public partial class ItemDisplayRuleSet : ScriptableObject
{
    [Serializable] public struct KeyAssetRuleGroup { public UnityEngine.Object keyAsset; public DisplayRuleGroup displayRuleGroup; }
    public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
}
public partial class CharacterModel : MonoBehaviour
{
    [Serializable] public struct RendererInfo { public Renderer renderer; public Material defaultMaterial; public ShadowCastingMode defaultShadowCastingMode; public bool ignoreOverlays, hideOnDeath; }
    public struct ParentedPrefabDisplay { public ItemIndex itemIndex; public GameObject instance; }
    public CharacterBody body; public ItemDisplayRuleSet itemDisplayRuleSet; public bool autoPopulateLightInfos, forceUpdate; public int invisibilityCount;
    public List<TemporaryOverlayInstance> temporaryOverlays = new();
    public RendererInfo[] baseRendererInfos = new RendererInfo[0];
    public EquipmentIndex currentEquipmentDisplayIndex { get; private set; } = EquipmentIndex.None;
    public KeyItemIndex currentKeyItemDisplayIndex { get; private set; } = KeyItemIndex.None;
    public List<ParentedPrefabDisplay> parentedPrefabDisplays { get; } = new();
    Inventory watched;
    void Start() { watched = body ? body.inventory : null; if (watched) { watched.onInventoryChanged += OnInventoryChanged; UpdateItemDisplay(watched); } }
    void OnDestroy() { if (watched) watched.onInventoryChanged -= OnInventoryChanged; }
    void OnInventoryChanged() { if (this && watched) UpdateItemDisplay(watched); }
    public void SetEquipmentDisplay(EquipmentIndex i) => currentEquipmentDisplayIndex = i;
    public void SetKeyItemDisplay(KeyItemIndex i) => currentKeyItemDisplayIndex = i;
    public void DisableAllItemDisplays() { foreach (var d in parentedPrefabDisplays) if (d.instance) Destroy(d.instance); parentedPrefabDisplays.Clear(); }
    public void UpdateItemDisplay(Inventory inventory)
    {
        if (!inventory) return;
        foreach (var d in parentedPrefabDisplays.ToArray())
            if (!d.instance || inventory.GetItemCount(d.itemIndex) <= 0) { if (d.instance) Destroy(d.instance); parentedPrefabDisplays.Remove(d); }
        var locator = GetComponent<ChildLocator>();
        foreach (var idx in inventory.itemAcquisitionOrder.ToArray())
        {
            if (!itemDisplayRuleSet || parentedPrefabDisplays.Any(d => d.itemIndex == idx)) continue;
            var key = ItemCatalog.GetItemDef(idx);
            var rules = key ? itemDisplayRuleSet.keyAssetRuleGroups.FirstOrDefault(g => g.keyAsset == key).displayRuleGroup.rules : null;
            foreach (var r in rules ?? new ItemDisplayRule[0])
            {
                var parent = locator ? locator.FindChild(r.childName) : null;
                if (r.ruleType != ItemDisplayRuleType.ParentedPrefab || !parent || !r.followerPrefab) continue;
                var go = Instantiate(r.followerPrefab); go.transform.SetParent(parent, false);
                go.transform.localPosition = r.localPos; go.transform.localRotation = Quaternion.Euler(r.localAngles); go.transform.localScale = r.localScale;
                parentedPrefabDisplays.Add(new() { itemIndex = idx, instance = go });
            }
        }
    }
}
public partial class ChildLocator : MonoBehaviour
{
    [Serializable] public struct NameTransformPair { public string name; public Transform transform; }
    public NameTransformPair[] transformPairs = new NameTransformPair[0];
    public Transform FindChild(string childName) => transformPairs?.FirstOrDefault(p => p.name == childName).transform;
}
public partial class HurtBox : MonoBehaviour
{
    public enum DamageModifier { Normal }
    public HealthComponent healthComponent; public bool isBullseye, isSniperTarget; public DamageModifier damageModifier; public HurtBoxGroup hurtBoxGroup; public int indexInGroup;
}
public partial class HurtBoxGroup : MonoBehaviour { public HurtBox[] hurtBoxes = new HurtBox[0]; public HurtBox mainHurtBox; public int bullseyeCount; }
[Serializable] public partial struct CharacterCameraParamsData
{
    public BlendableFloat pivotVerticalOffset; public BlendableVector3 idealLocalCameraPos;
    public static readonly CharacterCameraParamsData basic = new() { pivotVerticalOffset = 1.6f, idealLocalCameraPos = new Vector3(0f, 0f, -10f) };
}
public partial class CharacterCameraParams : ScriptableObject { public CharacterCameraParamsData data = CharacterCameraParamsData.basic; }
public partial class CameraTargetParams : MonoBehaviour
{
    public struct CameraParamsOverrideRequest { public CharacterCameraParamsData cameraParamsData; public float priority; }
    public struct CameraParamsOverrideHandle { internal object target; public bool isValid => target != null; }
    public Transform cameraPivotTransform; public CharacterCameraParams cameraParams;
    readonly List<object> overrides = new();
    public int overrideCount => overrides.Count;
    /// <summary>
    /// The request and transitionDuration are ignored and the override is only counted, whereas the
    /// game blends the camera toward the requested parameters.
    /// </summary>
    public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
    { var e = new object(); overrides.Add(e); return new() { target = e }; }
    public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f) { overrides.Remove(handle.target); return default; }
}
public partial class CharacterDeathBehavior : MonoBehaviour
{
    public SerializableEntityStateType deathState;
    public void OnDeath()
    {
        // The machine named Body gets the death state and every other machine goes idle, whereas
        // the game's CharacterDeathBehavior uses its deathStateMachine and idleStateMachine fields
        // instead.
        foreach (var m in GetComponents<EntityStateMachine>())
            m.SetNextState(m.customName == "Body" ? EntityStateCatalog.InstantiateState(deathState) ?? new GenericCharacterDeath() : new Idle());
    }
}
public partial class GenericSkill : MonoBehaviour
{
    public enum SkillOverridePriority { Default, Contextual }
    public SkillFamily _skillFamily;
    readonly List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new();
    SkillDef assigned; int _stock; float rechargeStopwatch;
    public SkillDef skillDef
    {
        get
        {
            var f = _skillFamily; SkillDef best = f && f.variants != null && f.defaultVariantIndex < f.variants.Length ? f.variants[f.defaultVariantIndex].skillDef : null;
            var bestP = (SkillOverridePriority)(-1);
            foreach (var o in overrides) if (o.priority >= bestP) { best = o.def; bestP = o.priority; }
            return best;
        }
    }
    public CharacterBody characterBody => GetComponent<CharacterBody>();
    public int stock { get => _stock; set => _stock = Mathf.Clamp(value, 0, maxStock); }
    public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
    float interval => skillDef ? skillDef.baseRechargeInterval : 0f;
    float rate { get { var d = skillDef; var b = characterBody; return d && d.attackSpeedBuffsRestockSpeed && b ? Mathf.Max(0.01f, b.attackSpeed) : 1f; } }
    public float cooldownRemaining => _stock >= maxStock ? 0f : Mathf.Max(0f, interval - rechargeStopwatch) / rate;
    // Starts the def's state on the machine it names (if that machine's state allows the interrupt) and spends stock.
    public bool ExecuteIfReady()
    {
        var d = skillDef;
        if (!d || !d.CanExecute(this)) return false;
        var m = EntityStateMachine.FindByCustomName(gameObject, d.activationStateMachineName);
        var state = EntityStateCatalog.InstantiateState(d.activationState);
        if (m && state != null && m.CanInterruptState(d.interruptPriority)) m.SetNextState(state);
        _stock = Mathf.Max(0, _stock - d.stockToConsume);
        return true;
    }
    public void RunRecharge(float dt)
    {
        int max = maxStock;
        if (_stock >= max) { rechargeStopwatch = 0f; return; }
        rechargeStopwatch += dt;
        var d = skillDef; float iv = interval;
        while (_stock < max && rechargeStopwatch >= iv) { _stock = Mathf.Min(max, _stock + Mathf.Max(1, d.rechargeStock)); rechargeStopwatch -= iv; }
        if (_stock >= max) rechargeStopwatch = 0f;
    }
    public void SetSkillOverride(object source, SkillDef def, SkillOverridePriority priority)
    {
        if (!def || overrides.Contains((source, def, priority))) return;
        overrides.Add((source, def, priority)); Changed();
    }
    public void UnsetSkillOverride(object source, SkillDef def, SkillOverridePriority priority) { if (overrides.Remove((source, def, priority))) Changed(); }
    // A new current def starts full.
    void Changed() { var d = skillDef; if (d == assigned) return; assigned = d; rechargeStopwatch = 0f; _stock = maxStock; }
    void Awake() { assigned = skillDef; _stock = maxStock; }
    void FixedUpdate() => RunRecharge(Time.fixedDeltaTime * rate);
}
public partial class SkillLocator : MonoBehaviour
{
    [Serializable] public struct PassiveSkill { public bool enabled; public string skillNameToken, skillDescriptionToken, keywordToken; public Sprite icon; }
    public GenericSkill primary, secondary, utility, special; public PassiveSkill passiveSkill;
}
public partial class EntityStateMachine : MonoBehaviour
{
    public string customName; public SerializableEntityStateType initialStateType, mainStateType;
    public EntityState state { get; private set; }
    EntityState nextState;
    void Awake() { var s = EntityStateCatalog.InstantiateState(initialStateType); if (s != null) SetState(s); }
    void FixedUpdate() { if (nextState != null) SetState(nextState); state?.FixedUpdate(); }
    void Update() { if (nextState != null) SetState(nextState); }
    void OnDestroy() { var s = state; state = null; s?.OnExit(); }
    public void SetState(EntityState newState) { nextState = null; newState.outer = this; state?.OnExit(); state = newState; newState.OnEnter(); }
    public void SetNextState(EntityState newNextState) { if (newNextState == null) return; newNextState.outer = this; nextState = newNextState; }
    public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));
    // The main state can always be interrupted; others by at least their minimum priority.
    public bool CanInterruptState(InterruptPriority interruptPriority)
    {
        var s = nextState ?? state;
        return s == null || s.GetType() == mainStateType.stateType || s.GetMinimumInterruptPriority() <= interruptPriority;
    }
    public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
    {
        if (gameObject) foreach (var m in gameObject.GetComponents<EntityStateMachine>()) if (m.customName == customName) return m;
        return null;
    }
}
