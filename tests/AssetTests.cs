/*
 * Exercises the Gnar model built from the test manifest: applying a skin rebuilds both rigs, the
 * Mini and Mega rigs swap along with the renderer, child-locator and hurtbox wiring, the animation
 * driver handles locomotion, idle breaks and actions, held items follow the active rig, projectile
 * ghosts pick their mesh and the character-select display previews Mega. Most tests spawn a body
 * with Host.Gnar(), reach its controller through GnarModelController.Of and advance the game with
 * Engine.Step, so the asserts read state only after the change has had a step to apply.
 */
using System.Collections.Generic;
using System.Linq;
using GnarSurvivor.Data;
using GnarSurvivor.Model;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace GnarSurvivor.Tests
{
    public class AssetTests : HostTest
    {
        // The tests' manifest (TwoSkins.json) has a second skin whose Mega form uses the Mini model, so no rock prop.
        [Fact]
        public void EachManifestSkinIsASkinDefAndApplyingOneRebuildsBothRigs()
        {
            // The skins are read from the body prefab's model, so this checks the catalog data
            // rather than a spawned instance; index 1 in this order is what ApplySkin(1) selects
            // below.
            var skins = GnarBody.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            Assert.Equal(new[] { "skinGnarDefault", "skinGnar1" }, skins.Select(s => s.name));
            Assert.NotNull(skins[1].icon);
            var gnar = Host.Gnar();
            var mc = GnarModelController.Of(gnar);
            Assert.Equal(0, mc.skinListIndex);
            // The old roots are kept so the asserts can see that the skin replaced both rigs; a
            // destroyed UnityEngine.Object converts to false, which is what Assert.False checks.
            GameObject oldMini = mc.mini.root, oldMega = mc.mega.root;
            gnar.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin(1);
            Engine.Step(0.02f);
            Assert.Equal(1, mc.skinListIndex);
            Assert.False(oldMini);
            Assert.False(oldMega);
            // Joint looks bones up on the rebuilt Mega rig, so these finds inspect the new
            // hierarchy under R_Hand, not the destroyed one.
            Assert.Null(mc.mega.Joint("R_Hand").Find("rock"));
            Assert.NotNull(mc.mega.Joint("R_Hand").Find("boomerang"));
        }

        [Fact]
        public void ModelShowsMiniThenMegaWithInfosLocatorHurtboxAndTransition()
        {
            var gnar = Host.Gnar();
            var mc = GnarModelController.Of(gnar);
            var model = gnar.modelLocator.modelTransform;
            var cm = model.GetComponent<CharacterModel>();
            var locator = model.GetComponent<ChildLocator>();
            // A fresh body starts in Mini: only the Mini root is active, and it is what the
            // CharacterModel renders and what the ChildLocator's Head points into.
            Assert.True(mc.mini.root.activeSelf);
            Assert.False(mc.mega.root.activeSelf);
            // Head height tells the rigs apart: 1.2 to 1.6 units up for Mini, 4.2 to 5 for Mega
            // below, so a wrong rig or scale falls outside these ranges.
            Assert.InRange(mc.mini.Joint("Head").position.y, 1.2f, 1.6f);
            Assert.Equal(mc.mini.renderers, cm.baseRendererInfos.Select(i => i.renderer));
            Assert.True(locator.FindChild("Head").IsChildOf(mc.mini.root.transform));
            Assert.Equal("idle1", mc.driver.CurrentClipName);

            // One 0.02 s step after entering Mega is enough for the active root, the renderer
            // infos and the locator's Head target to switch together.
            Host.Rage(gnar).ServerEnterMega();
            Engine.Step(0.02f);
            Assert.True(mc.isMega);
            Assert.False(mc.mini.root.activeSelf);
            Assert.True(mc.mega.root.activeSelf);
            Assert.InRange(mc.mega.Joint("Head").position.y, 4.2f, 5f);
            Assert.Equal(mc.mega.renderers, cm.baseRendererInfos.Select(i => i.renderer));
            Assert.True(locator.FindChild("Head").IsChildOf(mc.mega.root.transform));
            Assert.NotNull(locator.FindChild("MainHurtbox"));
            // The hurtbox's x scale is compared to four decimals with the written product 0.0145 /
            // 0.0115 × 0.9, about 1.1348.
            Assert.Equal(0.0145f / 0.0115f * 0.9f, model.Find("MainHurtbox").localScale.x, 4);
            Assert.Equal("idle1_in", mc.driver.CurrentClipName);
        }

        [Fact]
        public void LocomotionFollowsTheMotorAndIdleBreaksIntoAlternates()
        {
            var gnar = Host.Gnar();
            var driver = GnarModelController.Of(gnar).driver;
            Assert.Equal("idle1", driver.CurrentClipName);
            // A forward move vector is enough for the driver to be on run1 within 0.3 s.
            gnar.inputBank.moveVector = Vector3.forward;
            Engine.Step(0.3f);
            Assert.Equal("run1", driver.CurrentClipName);
            gnar.inputBank.moveVector = Vector3.zero;
            var motor = gnar.GetComponent<CharacterMotor>();
            // With no input, forcing the motor off the ground with 10 units of upward velocity
            // puts the driver in knockup_loop.
            motor.Motor.ForceUnground();
            motor.velocity = Vector3.up * 10f;
            Engine.Step(0.1f);
            Assert.Equal("knockup_loop", driver.CurrentClipName);
            Engine.Step(1f);
            var seen = new HashSet<string>();
            // 120 steps of 0.1 s, 12 s of standing, must show both the base idle1 and at least one
            // idle1_alt_ clip.
            for (int i = 0; i < 120; i++) { Engine.Step(0.1f); seen.Add(driver.CurrentClipName); }
            Assert.Contains("idle1", seen);
            Assert.Contains(seen, n => n.StartsWith("idle1_alt_"));
        }

        [Fact]
        public void ActionsAreTimeFittedBlendedAndThenChain()
        {
            var gnar = Host.Gnar();
            var mc = GnarModelController.Of(gnar);
            var driver = mc.driver;
            var arm = mc.mini.Joint("R_Shoulder");
            Quaternion before = arm.localRotation;
            // PlayAction returns the length it fitted the clip to, so asking for 0.31 s with a 0.1
            // s blend yields 0.31.
            Assert.Equal(0.31f, driver.PlayAction("spell1", 0.31f, 0.1f), 3);
            Engine.Step(0.02f);
            // The shoulder is sampled mid-blend and again 0.1 s later, so the bone must move both
            // while blending in and during playback.
            Quaternion blended = arm.localRotation;
            Engine.Step(0.1f);
            Assert.NotEqual(before, blended);
            Assert.NotEqual(blended, arm.localRotation);
            Assert.True(driver.IsActionPlaying);
            // By now 0.42 s have passed against the 0.31 s action, so the driver is back on idle1.
            Engine.Step(0.3f);
            Assert.False(driver.IsActionPlaying);
            Assert.Equal("idle1", driver.CurrentClipName);

            // Here -1 is passed for the length and spell3_bounce is named to follow; stepping just
            // past the returned length must land in that chained clip, still counted as an action.
            float alt = driver.PlayAction("idle1_alt_a", -1f, 0.1f, 0f, "spell3_bounce", false);
            Engine.Step(alt + 0.05f);
            Assert.Equal("spell3_bounce", driver.CurrentClipName);
            Assert.True(driver.IsActionPlaying);

            // An unknown clip name makes PlayAction return 0 rather than throw.
            Assert.Equal(0f, driver.PlayAction("no_such_clip"));
        }

        [Fact]
        public void HeldItemsSitOnGnarsBonesAndFollowTheFormSwitch()
        {
            var gnar = Host.Gnar();
            var mc = GnarModelController.Of(gnar);
            var cm = gnar.modelLocator.modelTransform.GetComponent<CharacterModel>();
            gnar.inventory.GiveItem(ItemCatalog.FindItemIndex("CritGlasses"), 1);
            Engine.Step(0.02f);
            // One pair of CritGlasses gives exactly one parented display, which Single enforces.
            var shown = cm.parentedPrefabDisplays.Single().instance.transform;
            // The display hangs under an IDRS_Head anchor that is a child of the Mini Head joint,
            // and that anchor's world scale is below 1.
            Assert.Equal("IDRS_Head", shown.parent.name);
            Assert.Same(mc.mini.Joint("Head"), shown.parent.parent);
            Assert.True(shown.parent.lossyScale.x < 1f);

            Host.Rage(gnar).ServerEnterMega();
            Engine.Step(0.02f);
            // The display is fetched again after the switch; its anchor now sits under the Mega
            // Head joint.
            shown = cm.parentedPrefabDisplays.Single().instance.transform;
            Assert.Same(mc.mega.Joint("Head"), shown.parent.parent);
        }

        /// <summary>
        /// The mesh filter on the ghost's Mesh child, whose shared mesh name shows which prop the
        /// projectile displays.
        /// </summary>
        static MeshFilter Ghost(ProjectileController p) => p.ghost.transform.Find("Mesh").GetComponent<MeshFilter>();

        [Fact]
        public void GhostsTakeTheOwnersSkinPropOrTheSharedRock()
        {
            var gnar = Host.Gnar();
            Host.Rage(gnar).ServerEnterMega();
            Engine.Step(0.1f);
            // 0.6 s after the throw, exactly one projectile is still in flight, which Single
            // enforces.
            gnar.skillLocator.primary.ExecuteIfReady();
            Engine.Step(0.6f);
            Assert.Equal("rock", Ghost(ProjectileController.instancesList.Single()).sharedMesh.name);
            Host.Clear();

            gnar = Host.Gnar();
            gnar.modelLocator.modelTransform.GetComponent<ModelSkinController>().ApplySkin(1);
            Host.Rage(gnar).ServerEnterMega();
            Engine.Step(0.1f);
            gnar.skillLocator.primary.ExecuteIfReady();
            Engine.Step(0.6f);
            // Skin 1's Mega form has no rock prop, so its ghost uses the mesh named GnarRock
            // instead of the rig's rock.
            Assert.Equal("GnarRock", Ghost(ProjectileController.instancesList.Single()).sharedMesh.name);
        }

        [Fact]
        public void TheCharacterSelectDisplayPreviewsMegaWithoutItemAnchors()
        {
            // The display prefab is instantiated on its own, without Host.Gnar, and given one step
            // to set up.
            var display = Object.Instantiate(GnarBody.displayPrefab);
            Engine.Step(0.02f);
            var mc = display.GetComponent<GnarModelController>();
            Assert.True(mc.mini.root.activeSelf);
            // The display's Mini rig has no item anchors.
            Assert.Empty(mc.mini.itemAnchors);
            // SetMegaPreview swaps the roots at once; the asserts follow without a step.
            mc.SetMegaPreview(true);
            Assert.True(mc.mega.root.activeSelf);
            Assert.False(mc.mini.root.activeSelf);
            Object.Destroy(display);
        }
    }
}
