/*
 * Owns the two rigs (mini and mega) built under a character model and keeps the animation driver,
 * renderer list, ChildLocator, hurtbox and item displays pointed at whichever rig is active.
 * BuildForSkin destroys any old rigs, builds both for a manifest skin entry, attaches item anchors
 * and applies the form; it runs from Start if nothing is built yet and again when a different skin
 * is applied. Update switches form when the body's MegaBuff appears or disappears, and
 * SetMegaPreview does the same by hand for display models. ApplyForm does the switching work for
 * all these paths.
 */
using System.Collections.Generic;
using GnarSurvivor.Data;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace GnarSurvivor.Model
{
    [DisallowMultipleComponent]
    public sealed class GnarModelController : MonoBehaviour
    {
        /// <summary>
        /// Stays -1 until the first build; projectile ghosts read it to pick matching prop meshes
        /// and clamp -1 to 0.
        /// </summary>
        public int skinListIndex = -1;
        /// <summary>
        /// When set, the buff is ignored and no item anchors or display refreshes happen.
        /// </summary>
        public bool isDisplay;      // character-select display: form doesn't follow the buff

        public GnarRig mini;
        public GnarRig mega;
        public GnarAnimDriver driver;

        private CharacterModel characterModel;
        private ModelSkinController skinController;
        private ChildLocator childLocator;
        private CharacterBody body;
        private bool built;
        /// <summary>
        /// False only until the first ApplyForm, so initial setup skips the idle1_in clip; later
        /// calls, including rebuilds for a new skin, play it.
        /// </summary>
        private bool switchedOnce;
        private float lastSwitch;

        public bool isMega { get; private set; }
        public GnarRig Active => isMega ? mega : mini;

        private void Awake()
        {
            characterModel = GetComponent<CharacterModel>();
            skinController = GetComponent<ModelSkinController>();
            childLocator = GetComponent<ChildLocator>();
            // Reuses an existing driver on the object or adds one.
            driver = GetComponent<GnarAnimDriver>() ?? gameObject.AddComponent<GnarAnimDriver>();
            if (skinController) skinController.onSkinApplied += OnSkinApplied;
        }

        private void OnDestroy()
        {
            if (skinController) skinController.onSkinApplied -= OnSkinApplied;
        }

        private void Start()
        {
            if (characterModel) body = characterModel.body;
            // Builds with the skin controller's current skin, or the first skin when there is no
            // controller or no skin yet.
            if (!built) BuildForSkin(skinController && skinController.currentSkinIndex >= 0 ? skinController.currentSkinIndex : 0);
        }

        private void OnSkinApplied(int index)
        {
            // Same skin re-applied: refresh renderer infos instead of rebuilding the rigs.
            if (built && (index == skinListIndex || index < 0)) { ApplyRendererInfos(); return; }
            BuildForSkin(index);
        }

        public void BuildForSkin(int listIndex)
        {
            GnarManifest m = GnarAssets.Manifest;
            if (m == null || m.skins.Length == 0) return;
            // An out-of-range index falls back to the first skin.
            if (listIndex < 0 || listIndex >= m.skins.Length) listIndex = 0;
            // Rebuilding the same skin would only recreate identical rigs, so it returns early.
            if (built && listIndex == skinListIndex) return;
            SkinEntry s = m.skins[listIndex];
            skinListIndex = listIndex;

            // Old rig roots are destroyed before new ones are built, so only one pair exists under
            // the model.
            if (mini != null && mini.root) Destroy(mini.root);
            if (mega != null && mega.root) Destroy(mega.root);
            mini = GnarRig.Build(GnarAssets.GetModel(s.mini.model), s.mini, transform, GnarPlugin.MiniUnitScale.Value, false, "Rig_Mini");
            mega = GnarRig.Build(GnarAssets.GetModel(s.mega.model), s.mega, transform, GnarPlugin.MegaUnitScale.Value, true, "Rig_Mega");
            foreach (var rig in new[] { mini, mega })
            {
                // Each form's yaw comes from plugin config and is applied to its rig root.
                rig.root.transform.localRotation = Quaternion.Euler(0f, rig.isMega ? GnarPlugin.MegaYaw.Value : GnarPlugin.MiniYaw.Value, 0f);
                if (!isDisplay) rig.itemAnchors = GnarItemDisplays.Attach(transform, rig);
            }
            built = true;
            if (characterModel) body = characterModel.body;
            // Gives the driver the body's motor so locomotion can read grounding and velocity.
            driver.SetBody(body);
            ApplyForm(forceRebuildInfos: true);
        }

        private void Update()
        {
            if (!built || isDisplay || !body) return;
            // Polled every frame; a change in buff presence switches form and records the time.
            bool nowMega = body.HasBuff(GnarContent.MegaBuff);
            if (nowMega != isMega)
            {
                isMega = nowMega;
                lastSwitch = Time.time;
                ApplyForm(forceRebuildInfos: true);
            }
        }

        /// <summary>Character-select dummy toggle.</summary>
        public void SetMegaPreview(bool mega)
        {
            if (mega == isMega) return;
            isMega = mega;
            ApplyForm(forceRebuildInfos: true);
        }

        private void ApplyForm(bool forceRebuildInfos)
        {
            if (!built) return;
            // Only the active rig's root stays enabled; the inactive rig keeps its objects and
            // item anchors for the next switch.
            mini.root.SetActive(!isMega);
            mega.root.SetActive(isMega);
            var rig = Active;
            // Bind resets the pose and clears the clip, so locomotion restarts on the new rig.
            driver.Bind(rig, isMega ? GnarAssets.MegaClips : GnarAssets.MiniClips);
            // Sets the speed that counts as a 1× run rate for each form.
            driver.runSpeedBaseline = isMega ? 7f : 6.5f;
            ApplyRendererInfos();
            UpdateChildLocator();

            // Hurtbox sizing: scale with the mega/mini size ratio.
            Transform hurtbox = transform.Find("MainHurtbox");
            // For example, mini scale 1 and mega scale 1.7 give 1.7 × 0.9 = 1.53. A mini scale of
            // 0 or less uses 1.7, and the Max keeps the multiplier at 1 or above.
            float megaRatio = GnarPlugin.MiniUnitScale.Value > 0f ? GnarPlugin.MegaUnitScale.Value / GnarPlugin.MiniUnitScale.Value : 1.7f;
            float hurtMul = Mathf.Max(1f, megaRatio * 0.9f);
            if (hurtbox) hurtbox.localScale = Vector3.one * (isMega ? hurtMul : 1f);

            if (!isDisplay) GnarItemDisplays.Refresh(characterModel, body);

            // If idle1_in is missing, PlayAction returns 0 and locomotion carries on; otherwise
            // the clip runs once and returns to locomotion.
            if (switchedOnce) driver.PlayAction("idle1_in", -1f, 0.05f);
            switchedOnce = true;
        }

        /// <summary>
        /// Builds one renderer entry per non-null renderer of the active rig, taking the material
        /// at the same index, then sets forceUpdate on the CharacterModel.
        /// </summary>
        private void ApplyRendererInfos()
        {
            if (!characterModel || !built) return;
            var rig = Active;
            var list = new List<CharacterModel.RendererInfo>();
            for (int i = 0; i < rig.renderers.Length; i++)
            {
                if (!rig.renderers[i]) continue;
                list.Add(new CharacterModel.RendererInfo
                {
                    renderer = rig.renderers[i],
                    defaultMaterial = rig.materials[i],
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = false,
                    hideOnDeath = false,
                });
            }
            characterModel.baseRendererInfos = list.ToArray();
            characterModel.forceUpdate = true;
        }

        /// <summary>
        /// Fixed named joints come first, item anchors replace any fixed entry with the same name,
        /// then earlier entries are kept only if they point outside both rigs and no entry of that
        /// name exists yet.
        /// </summary>
        private void UpdateChildLocator()
        {
            if (!childLocator) return;
            var rig = Active;
            List<ChildLocator.NameTransformPair> pairs = new List<ChildLocator.NameTransformPair>();
            void AddIf(string n, Transform t) { if (t) pairs.Add(new ChildLocator.NameTransformPair { name = n, transform = t }); }
            // Each name is added only when its joint, or the fallback joint, exists.
            AddIf("MuzzleHandR", rig.Joint("R_Hand") ?? rig.Joint("R_Hand_Weapon"));
            AddIf("MuzzleHandL", rig.Joint("L_Hand"));
            AddIf("Head", rig.Joint("Head"));
            AddIf("Root", rig.joints[0]);
            AddIf("Chest", rig.Joint("Spine2") ?? rig.Joint("Spine1"));
            AddIf("Pelvis", rig.Joint("Pelvis") ?? rig.joints[0]);
            // Item display anchors.
            foreach (var a in rig.itemAnchors)
            {
                pairs.RemoveAll(p => p.name == a.name);
                if (a.transform) pairs.Add(a);
            }
            // Preserve other existing entries that don't point into his rigs.
            if (childLocator.transformPairs != null)
                foreach (var p in childLocator.transformPairs)
                {
                    if (!p.transform) continue;
                    // IsChildOf is true for the root itself, so entries pointing at the active
                    // rig's root are dropped too.
                    if (p.transform.IsChildOf(rig.root.transform)) continue; // one of his rigs (or a leftover item anchor)
                    if (pairs.Exists(q => q.name == p.name)) continue;       // we already supplied a replacement
                    if (mini != null && p.transform.IsChildOf(mini.root.transform)) continue;
                    if (mega != null && p.transform.IsChildOf(mega.root.transform)) continue;
                    pairs.Add(p);
                }
            childLocator.transformPairs = pairs.ToArray();
        }

        // --- Utility -----------------------------------------------------------
        public static GnarModelController Of(Transform modelTransform) =>
            modelTransform ? modelTransform.GetComponent<GnarModelController>() : null;

        /// <summary>
        /// Returns null when the body, its model locator or its model transform is missing, or when
        /// the model has no controller.
        /// </summary>
        public static GnarModelController Of(CharacterBody b) =>
            (b && b.modelLocator && b.modelLocator.modelTransform) ? b.modelLocator.modelTransform.GetComponent<GnarModelController>() : null;
    }
}
