// Stand-in for the game Risk of Rain 2 (RoR2 character parts), KinematicCharacterController and HG.BlendableTypes:
// motor on the flat ground plane, direction, input, model/skins/item displays, hurtboxes, camera params, death.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using UnityEngine;
using UnityEngine.Rendering;

namespace KinematicCharacterController
{
    public partial class KinematicCharacterMotor : MonoBehaviour
    {
        internal bool mustUnground;
        public void ForceUnground(float time = 0.1f) => mustUnground = true;
    }
}

namespace HG.BlendableTypes
{
    [Serializable] public partial struct BlendableFloat
    {
        public float value, alpha;
        public static implicit operator BlendableFloat(float v) => new BlendableFloat { value = v, alpha = 1f };
    }
    [Serializable] public partial struct BlendableVector3
    {
        public Vector3 value; public float alpha;
        public static implicit operator BlendableVector3(Vector3 v) => new BlendableVector3 { value = v, alpha = 1f };
    }
}

namespace RoR2
{
    using HG.BlendableTypes;

    public partial class CharacterMotor : MonoBehaviour
    {
        public const float gravity = -30f;
        public float mass = 100f;
        public Vector3 velocity, moveDirection;
        public bool isGrounded { get; private set; }
        public KinematicCharacterController.KinematicCharacterMotor Motor => GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
        void Awake() => isGrounded = transform.position.y <= 1e-3f;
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
            else velocity.y += gravity * dt;
            var p = transform.position + velocity * dt;
            if (!unground && p.y <= 0f && velocity.y <= 0f) { p.y = 0f; velocity.y = 0f; isGrounded = true; }
            transform.position = p;
        }
    }
    public partial class RootMotionAccumulator : MonoBehaviour { }
    public partial class CharacterDirection : MonoBehaviour
    {
        public Transform targetTransform, overrideAnimatorForwardTransform;
        public RootMotionAccumulator rootMotionAccumulator;
        public Animator modelAnimator;
        public bool driveFromRootRotation;
        public float turnSpeed = 360f;
        public Vector3 moveVector;
        public float yaw;
        static float YawOf(Vector3 v) => Mathf.Atan2(v.x, v.z) * Mathf.Rad2Deg;
        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 0f, 1f);
            set { if (value.x * value.x + value.z * value.z > 1e-6f) { yaw = YawOf(value); Apply(); } }
        }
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
        Vector3 aim = new Vector3(0f, 0f, 1f);
        public Vector3 aimDirection { get => aim; set { if (value.sqrMagnitude > 1e-8f) aim = value.normalized; } }
        public Vector3 aimOrigin { get { var b = GetComponent<CharacterBody>(); return b && b.aimOriginTransform ? b.aimOriginTransform.position : transform.position; } }
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }
    public partial class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool dontDetatchFromParent, normalizeToFloor, autoUpdateModelTransform = true;
    }

    // ---- skins ----
    public partial class SkinDefParams : ScriptableObject
    {
        [Serializable] public struct GameObjectActivation { public GameObject gameObject; public bool shouldActivate; }
        [Serializable] public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        [Serializable] public struct ProjectileGhostReplacement { public GameObject projectilePrefab, projectileGhostReplacementPrefab; }
        [Serializable] public struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public ProjectileGhostReplacement[] projectileGhostReplacements = new ProjectileGhostReplacement[0];
        public MinionSkinReplacement[] minionSkinReplacements = new MinionSkinReplacement[0];
    }
    public partial class SkinDef : ScriptableObject
    {
        public string nameToken; public Sprite icon; public GameObject rootObject;
        public SkinDef[] baseSkins = new SkinDef[0]; public SkinDefParams skinDefParams;
    }
    public partial class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public int currentSkinIndex = -1;
        public event Action<int> onSkinApplied;
        void Start() { if (currentSkinIndex < 0 && skins != null && skins.Length > 0) ApplySkin(0); }
        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length) return;
            currentSkinIndex = skinIndex; onSkinApplied?.Invoke(skinIndex);
        }
    }
    public partial class TemporaryOverlayInstance { }

    // ---- model and item displays ----
    public enum ItemDisplayRuleType { ParentedPrefab, LimbMask }
    [Serializable] public partial struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType; public GameObject followerPrefab; public string childName;
        public Vector3 localPos, localAngles, localScale;
    }
    [Serializable] public partial struct DisplayRuleGroup { public ItemDisplayRule[] rules; public bool isEmpty => rules == null || rules.Length == 0; }
    public partial class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable] public struct KeyAssetRuleGroup { public UnityEngine.Object keyAsset; public DisplayRuleGroup displayRuleGroup; }
        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
        public DisplayRuleGroup FindDisplayRuleGroup(UnityEngine.Object keyAsset)
        {
            if (keyAsset) foreach (var g in keyAssetRuleGroups) if (g.keyAsset == keyAsset) return g.displayRuleGroup;
            return default;
        }
    }
    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable] public struct RendererInfo
        {
            public Renderer renderer; public Material defaultMaterial; public ShadowCastingMode defaultShadowCastingMode; public bool ignoreOverlays, hideOnDeath;
        }
        public struct ParentedPrefabDisplay { public ItemIndex itemIndex; public GameObject instance; }
        public CharacterBody body;
        public ItemDisplayRuleSet itemDisplayRuleSet;
        public bool autoPopulateLightInfos, forceUpdate;
        public int invisibilityCount;
        public List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public EquipmentIndex currentEquipmentDisplayIndex { get; private set; } = EquipmentIndex.None;
        public KeyItemIndex currentKeyItemDisplayIndex { get; private set; } = KeyItemIndex.None;
        public List<ParentedPrefabDisplay> parentedPrefabDisplays { get; } = new List<ParentedPrefabDisplay>();
        Inventory watched;
        void Start()
        {
            watched = body ? body.inventory : null;
            if (!watched) return;
            watched.onInventoryChanged += OnInventoryChanged; UpdateItemDisplay(watched);
        }
        void OnDestroy() { if (watched) watched.onInventoryChanged -= OnInventoryChanged; }
        void OnInventoryChanged() { if (this && watched) UpdateItemDisplay(watched); }
        public void SetEquipmentDisplay(EquipmentIndex i) => currentEquipmentDisplayIndex = i;
        public void SetKeyItemDisplay(KeyItemIndex i) => currentKeyItemDisplayIndex = i;
        public void DisableAllItemDisplays()
        {
            foreach (var d in parentedPrefabDisplays) if (d.instance) Destroy(d.instance);
            parentedPrefabDisplays.Clear();
        }
        public void UpdateItemDisplay(Inventory inventory)
        {
            if (!inventory) return;
            foreach (var d in parentedPrefabDisplays.ToArray())
                if (!d.instance || inventory.GetItemCount(d.itemIndex) <= 0) { if (d.instance) Destroy(d.instance); parentedPrefabDisplays.Remove(d); }
            var locator = GetComponent<ChildLocator>();
            foreach (var idx in inventory.itemAcquisitionOrder.ToArray())
            {
                if (!itemDisplayRuleSet || parentedPrefabDisplays.Any(d => d.itemIndex == idx)) continue;
                var group = itemDisplayRuleSet.FindDisplayRuleGroup(ItemCatalog.GetItemDef(idx));
                if (group.isEmpty) continue;
                foreach (var r in group.rules)
                {
                    var parent = locator ? locator.FindChild(r.childName) : null;
                    if (r.ruleType != ItemDisplayRuleType.ParentedPrefab || !parent || !r.followerPrefab) continue;
                    var go = Instantiate(r.followerPrefab); go.transform.SetParent(parent, false);
                    go.transform.localPosition = r.localPos; go.transform.localRotation = Quaternion.Euler(r.localAngles); go.transform.localScale = r.localScale;
                    parentedPrefabDisplays.Add(new ParentedPrefabDisplay { itemIndex = idx, instance = go });
                }
            }
        }
    }
    public partial class ChildLocator : MonoBehaviour
    {
        [Serializable] public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public int FindChildIndex(string childName) => transformPairs == null ? -1 : Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(string childName) { int i = FindChildIndex(childName); return i < 0 ? null : transformPairs[i].transform; }
    }
    public partial class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent; public bool isBullseye, isSniperTarget; public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup; public int indexInGroup;
    }
    public partial class HurtBoxGroup : MonoBehaviour { public HurtBox[] hurtBoxes = new HurtBox[0]; public HurtBox mainHurtBox; public int bullseyeCount; }
    public partial class HitBox : MonoBehaviour { }
    public partial class HitBoxGroup : MonoBehaviour { public string groupName; public HitBox[] hitBoxes = new HitBox[0]; }

    // ---- camera ----
    [Serializable] public partial struct CharacterCameraParamsData
    {
        public BlendableFloat pivotVerticalOffset; public BlendableVector3 idealLocalCameraPos;
        public static readonly CharacterCameraParamsData basic = new CharacterCameraParamsData { pivotVerticalOffset = 1.6f, idealLocalCameraPos = new Vector3(0f, 0f, -10f) };
    }
    public partial class CharacterCameraParams : ScriptableObject { public CharacterCameraParamsData data = CharacterCameraParamsData.basic; }
    public partial class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideRequest { public CharacterCameraParamsData cameraParamsData; public float priority; }
        public struct CameraParamsOverrideHandle { internal object target; public bool isValid => target != null; }
        sealed partial class Entry { public CameraParamsOverrideRequest request; }
        public Transform cameraPivotTransform;
        public CharacterCameraParams cameraParams;
        readonly List<Entry> overrides = new List<Entry>();
        public int overrideCount => overrides.Count;
        public IReadOnlyList<CameraParamsOverrideRequest> currentOverrides => overrides.Select(e => e.request).ToList();
        public CharacterCameraParamsData currentCameraParamsData => overrides.Count > 0
            ? overrides.OrderBy(e => e.request.priority).Last().request.cameraParamsData : cameraParams ? cameraParams.data : CharacterCameraParamsData.basic;
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        { var e = new Entry { request = request }; overrides.Add(e); return new CameraParamsOverrideHandle { target = e }; }
        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        { overrides.Remove(handle.target as Entry); return default; }
    }

    // ---- death ----
    public partial class CharacterDeathBehavior : MonoBehaviour
    {
        public SerializableEntityStateType deathState;
        public void OnDeath()
        {
            foreach (var m in GetComponents<EntityStateMachine>())
                m.SetNextState(m.customName == "Body" ? EntityStateCatalog.InstantiateState(deathState) ?? new GenericCharacterDeath() : new Idle());
        }
    }
}
