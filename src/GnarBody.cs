/*
 * Builds and registers the Gnar survivor by cloning the stock Commando body, removing its child
 * objects and rebuilding a model hierarchy with custom controllers, a hurtbox, camera settings and
 * a death state. Create is the single entry point and runs its steps in a fixed order: language
 * tokens, projectiles, body, skills, lobby display, skins, survivor definition, then a token
 * check. The static prefab fields are filled along the way and read by later steps, so AddSkins
 * depends on bodyPrefab being set, and the display's skins come from the body's
 * ModelSkinController.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using GnarSurvivor.Model;

namespace GnarSurvivor
{
    internal static class GnarBody
    {
        /// <summary>
        /// One colour shared by the body's bodyColor and the survivor's primaryColor.
        /// </summary>
        public static readonly Color BodyColor = new Color(0.93f, 0.62f, 0.25f);

        public static GameObject bodyPrefab;
        public static GameObject displayPrefab;
        public static SurvivorDef survivorDef;

        /// <summary>
        /// Expects GnarAssets to be initialised already, because language registration, the
        /// portrait and the skins all read its manifest and icons.
        /// </summary>
        public static void Create()
        {
            GnarLanguage.Register();
            Projectiles.GnarProjectiles.Create();

            bodyPrefab = CloneBody();
            ContentAddition.AddBody(bodyPrefab);

            // Skills are attached after the prefab is registered, and GnarLanguage.Verify at the
            // end reads the skill definitions this call produces.
            GnarSkills.Create(bodyPrefab);

            displayPrefab = BuildDisplay();

            AddSkins();
            var bodyMsc = bodyPrefab.GetComponentInChildren<ModelSkinController>();
            // AddSkins fills only the body's skin array, and the display is given that same array,
            // so skin indices chosen in the lobby match the body's.
            displayPrefab.GetComponentInChildren<ModelSkinController>().skins = bodyMsc.skins;

            survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.cachedName = "Gnar";
            survivorDef.displayNameToken = "GNAR_NAME";
            survivorDef.descriptionToken = "GNAR_DESCRIPTION";
            survivorDef.outroFlavorToken = "GNAR_OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = "GNAR_OUTRO_FAILURE";
            survivorDef.primaryColor = BodyColor;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.desiredSortPosition = 100f;
            ContentAddition.AddSurvivorDef(survivorDef);

            // Runs last so that every skill and skin token exists by the time it is checked.
            GnarLanguage.Verify();
        }

        static GameObject CloneBody()
        {
            // Commando's prefab is the template for the body. Without it nothing can be built, so
            // the exception aborts Create, and the plugin's Awake catches and logs it.
            var commando = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            if (!commando) throw new Exception("CommandoBody not found; cannot clone");

            // These positions are read from the original before cloning, because the clone's
            // children are destroyed below. A fixed offset is used when a child isn't present.
            Vector3 aimOrigin = commando.transform.Find("AimOrigin") ? commando.transform.Find("AimOrigin").localPosition : new Vector3(0, 0.4f, 0);
            Vector3 modelBase = commando.transform.Find("ModelBase") ? commando.transform.Find("ModelBase").localPosition : new Vector3(0, -0.92f, 0);

            // Item display data is taken from the original Commando, whose hierarchy is still
            // intact at this point.
            GnarItemDisplays.CaptureFromCommando(commando);

            var body = PrefabAPI.InstantiateClone(commando, "GnarBody");

            var sfx = body.GetComponent<SfxLocator>();
            // Blanked so that Commando's death and bark sounds don't play for this body.
            if (sfx) { sfx.deathSound = ""; sfx.barkSound = ""; }

            // Loops from the last child down because each removal shifts the indices of the
            // children after it. DestroyImmediate removes them at once, so Commando's children
            // never exist alongside the new ones created below.
            for (int i = body.transform.childCount - 1; i >= 0; i--)
                UnityEngine.Object.DestroyImmediate(body.transform.GetChild(i).gameObject);

            var characterBody = body.GetComponent<CharacterBody>();
            characterBody.baseNameToken = "GNAR_NAME";
            characterBody.subtitleNameToken = "GNAR_SUBTITLE";
            characterBody.bodyColor = BodyColor;
            var portrait = Data.GnarAssets.GetIcon("icons/gnar_circle.png");
            if (portrait) characterBody.portraitIcon = portrait.texture;
            characterBody.baseMaxHealth = 110f;
            characterBody.levelMaxHealth = 33f;
            characterBody.baseRegen = 1f;
            characterBody.levelRegen = 0.2f;
            characterBody.baseArmor = 0f;
            characterBody.levelArmor = 0f;
            characterBody.baseMaxShield = 0f;
            characterBody.levelMaxShield = 0f;
            characterBody.baseDamage = 12f;
            characterBody.levelDamage = 2.4f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.levelAttackSpeed = 0f;
            characterBody.baseCrit = 1f;
            characterBody.levelCrit = 0f;
            characterBody.baseMoveSpeed = 7.2f;
            characterBody.levelMoveSpeed = 0f;
            characterBody.baseJumpPower = 15f;
            characterBody.levelJumpPower = 0f;
            characterBody.baseJumpCount = 1;
            characterBody.baseAcceleration = 80f;
            characterBody.sprintingSpeedMultiplier = 1.45f;
            // With automatic level stats turned off, the explicit level values set above are used
            // as written.
            characterBody.autoCalculateLevelStats = false;
            characterBody.rootMotionInMainState = false;
            characterBody.hullClassification = HullClassification.Human;
            characterBody.isChampion = false;

            // ModelBase, CameraPivot and AimOrigin are recreated under their usual names, using
            // the saved or fixed positions.
            var modelBaseT = new GameObject("ModelBase").transform;
            modelBaseT.SetParent(body.transform, false);
            modelBaseT.localPosition = modelBase;
            modelBaseT.localRotation = Quaternion.identity;

            var cameraPivotT = new GameObject("CameraPivot").transform;
            cameraPivotT.SetParent(body.transform, false);
            cameraPivotT.localPosition = new Vector3(0f, 1f, 0f);

            var aimT = new GameObject("AimOrigin").transform;
            aimT.SetParent(body.transform, false);
            aimT.localPosition = aimOrigin;
            characterBody.aimOriginTransform = aimT;

            // The model starts empty, with no locator pairs, renderers or skins. SetupHurtbox and
            // AddSkins add to it later.
            var model = new GameObject("mdlGnar");
            model.transform.SetParent(modelBaseT, false);
            var locator = model.AddComponent<ChildLocator>();
            locator.transformPairs = new ChildLocator.NameTransformPair[0];

            var characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            // Uses the rule set that GnarItemDisplays built from Commando's data above.
            characterModel.itemDisplayRuleSet = GnarItemDisplays.RuleSet;
            characterModel.autoPopulateLightInfos = true;
            characterModel.invisibilityCount = 0;
            characterModel.temporaryOverlays = new List<TemporaryOverlayInstance>();
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[0];
            model.AddComponent<ModelSkinController>().skins = new SkinDef[0];
            model.AddComponent<GnarAnimDriver>();
            model.AddComponent<GnarModelController>();

            SetupHurtbox(body, model, locator);

            var modelLocator = body.GetComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBaseT;
            modelLocator.dontDetatchFromParent = false;
            modelLocator.normalizeToFloor = false;

            var direction = body.GetComponent<CharacterDirection>();
            if (direction)
            {
                // Turning rotates ModelBase directly at 720 degrees per second, with the animator
                // and root-motion drivers cleared.
                direction.targetTransform = modelBaseT;
                direction.overrideAnimatorForwardTransform = null;
                direction.rootMotionAccumulator = null;
                direction.modelAnimator = null;
                direction.driveFromRootRotation = false;
                direction.turnSpeed = 720f;
            }

            var cameraParams = body.GetComponent<CameraTargetParams>();
            if (cameraParams)
            {
                cameraParams.cameraPivotTransform = cameraPivotT;
                var cp = ScriptableObject.CreateInstance<CharacterCameraParams>();
                cp.name = "ccpGnar";
                // Starts from the cloned camera data, or from the stock basic data when there is
                // none. It then sets the pivot offset and places the camera 7.5 units behind the
                // pivot.
                cp.data = cameraParams.cameraParams ? cameraParams.cameraParams.data : CharacterCameraParamsData.basic;
                cp.data.pivotVerticalOffset = 0.95f;
                cp.data.idealLocalCameraPos = new Vector3(0f, 0f, -7.5f);
                cameraParams.cameraParams = cp;
            }

            var deathBehavior = body.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior)
            {
                // The death state type is registered with content so that this serializable
                // reference to it can resolve.
                deathBehavior.deathState = new SerializableEntityStateType(typeof(States.GnarDeath));
                ContentAddition.AddEntityState(typeof(States.GnarDeath), out _);
            }

            // Rage and form behaviour are added to the body root rather than to the model.
            body.AddComponent<GnarRageController>();
            body.AddComponent<GnarFormSync>();
            return body;
        }

        /// <summary>
        /// Gives the model one capsule hurtbox that serves as both main box and bullseye. The
        /// capsule is 1.5 tall with radius 0.5 along the Y axis, centred 0.9 above the model
        /// origin, so it spans about 0.15 to 1.65. Its indexInGroup of 0 matches its slot in
        /// hurtBoxes, and bullseyeCount of 1 matches the single isBullseye box.
        /// </summary>
        static void SetupHurtbox(GameObject body, GameObject model, ChildLocator locator)
        {
            var mainHurtbox = new GameObject("MainHurtbox");
            mainHurtbox.transform.SetParent(model.transform, false);
            mainHurtbox.transform.localPosition = new Vector3(0, 0.9f, 0);
            mainHurtbox.layer = LayerIndex.entityPrecise.intVal;
            var capsule = mainHurtbox.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.5f;
            capsule.direction = 1;

            var group = model.AddComponent<HurtBoxGroup>();
            var hurtBox = mainHurtbox.AddComponent<HurtBox>();
            hurtBox.healthComponent = body.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            hurtBox.isSniperTarget = true;
            hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            hurtBox.hurtBoxGroup = group;
            hurtBox.indexInGroup = 0;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;

            // Appends a name entry so the hurtbox can be looked up through ChildLocator as
            // "MainHurtbox" without dropping earlier pairs.
            locator.transformPairs = locator.transformPairs
                .Append(new ChildLocator.NameTransformPair { name = "MainHurtbox", transform = mainHurtbox.transform })
                .ToArray();
        }

        /// <summary>
        /// Builds the lobby model in the scene with the same controllers as the body model, flagged
        /// with isDisplay. It then clones it into a prefab that is not network-registered and
        /// destroys the scene copy. No CharacterBody is linked, and the skins are left empty for
        /// Create to fill in.
        /// </summary>
        static GameObject BuildDisplay()
        {
            var display = new GameObject("GnarDisplay");
            display.AddComponent<ChildLocator>().transformPairs = new ChildLocator.NameTransformPair[0];
            var characterModel = display.AddComponent<CharacterModel>();
            characterModel.autoPopulateLightInfos = true;
            characterModel.invisibilityCount = 0;
            characterModel.temporaryOverlays = new List<TemporaryOverlayInstance>();
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[0];
            display.AddComponent<ModelSkinController>().skins = new SkinDef[0];
            display.AddComponent<GnarAnimDriver>();
            var controller = display.AddComponent<GnarModelController>();
            controller.isDisplay = true;

            var prefab = PrefabAPI.InstantiateClone(display, "GnarDisplay", false);
            UnityEngine.Object.Destroy(display);
            return prefab;
        }

        /// <summary>
        /// Adds one SkinDef for each manifest skin, all rooted at the body model. Index 0 becomes
        /// "skinGnarDefault", while index 2 becomes "skinGnar2" with token "GNAR_SKIN_2", matching
        /// what GnarLanguage registers and verifies. The defs carry no renderer, mesh or activation
        /// changes of their own.
        /// </summary>
        static void AddSkins()
        {
            var model = bodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            foreach (var skin in Data.GnarAssets.Manifest.skins)
            {
                var def = R2API.Skins.CreateNewSkinDef(new R2API.SkinDefParamsInfo
                {
                    Name = skin.index == 0 ? "skinGnarDefault" : "skinGnar" + skin.index,
                    NameToken = "GNAR_SKIN_" + skin.index,
                    Icon = Data.GnarAssets.GetIcon(skin.icon),
                    RootObject = model,
                    BaseSkins = new SkinDef[0],
                    RendererInfos = new CharacterModel.RendererInfo[0],
                    GameObjectActivations = new SkinDefParams.GameObjectActivation[0],
                    MeshReplacements = new SkinDefParams.MeshReplacement[0],
                    ProjectileGhostReplacements = new SkinDefParams.ProjectileGhostReplacement[0],
                    MinionSkinReplacements = new SkinDefParams.MinionSkinReplacement[0],
                });
                R2API.Skins.AddSkinToCharacter(bodyPrefab, def);
            }
        }
    }
}
