/*
 * Checks the plug-in's registration against the host loaded once in Host: clean start-up logs, the
 * config entries and the reset of the stored Mega scale, language-token verification, and the
 * survivor's body, skills and buffs, ending with a live body. One test instead runs the example
 * program as a separate dotnet process with its own config folder, because the in-process plug-in
 * has already bound its config and cannot start again with a different stored value.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using GnarSurvivor.Model;
using GnarSurvivor.States;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using Xunit;

namespace GnarSurvivor.Tests
{
    public class PluginTests : HostTest
    {
        [Fact]
        public void StartRegistersGnarWritesEveryEntryAndResetsTheStoredMegaScale()
        {
            // Collects log lines up to the registration message; the next assertion proves that
            // message exists, since otherwise TakeWhile would return the whole history and the
            // checks would pass vacuously.
            var start = ManualLogSource.History.TakeWhile(l => !l.EndsWith("Gnar registered.")).ToList();
            Assert.True(start.Count < ManualLogSource.History.Count);
            Assert.DoesNotContain(start, l => l.StartsWith("[Error") || l.StartsWith("[Warning"));
            // The 0.0234 written by Host has become 0.0145, both in memory and in the saved file
            // below.
            Assert.Equal(0.0145f, GnarPlugin.MegaUnitScale.Value);
            string cfg = File.ReadAllText(Host.ConfigFile);
            Assert.Contains("Mega scale = 0.0145", cfg);
            // The file held only the Mega scale, so finding every other key proves the plug-in
            // saved all its entries.
            foreach (var key in new[] { "Mini scale", "Mini yaw offset", "Mega yaw offset", "Rage gain multiplier", "Mega rage drain per second",
                                        "Mini rage decay per second", "Voice lines", "Voice volume", "Effect volume" })
                Assert.Contains(key + " = ", cfg);
        }

        [Fact]
        public void AStoredMegaScaleOutsideTheResetValuesIsKept()
        {
            // A separate folder keeps this run's config apart from the shared one in Host.
            string dir = Path.Combine(Host.Dir, "second-start"), cfg = Path.Combine(dir, "config", GnarPlugin.Guid + ".cfg");
            Directory.CreateDirectory(Path.GetDirectoryName(cfg));
            File.WriteAllText(cfg, "[Visuals]\nMega scale = 0.02\n");
            // The example runs with dir as its working directory, where the config folder was just
            // prepared.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "GnarExample.dll")) { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var example = Process.Start(start))
            {
                // Sending quit lets the example end after start-up; ReadToEnd then waits for all
                // of its output before the assertion.
                example.StandardInput.WriteLine("quit");
                Assert.Contains("Gnar registered.", example.StandardOutput.ReadToEnd());
                example.WaitForExit();
            }
            // 0.02 is kept unchanged, unlike the 0.0234 in the first test.
            Assert.Contains("Mega scale = 0.02\n", File.ReadAllText(cfg));
        }

        [Fact]
        public void VerifyReportsOnlyTokensThatWereNeverRegistered()
        {
            // A registered token resolves to its text, the control case for the check below.
            Assert.Equal("Rockless", Language.GetString("GNAR_SKIN_1"));
            string token = GnarSkills.MegaSpecial.skillNameToken;
            // The skill's token is swapped for one never added and restored in finally, so later
            // tests see the real skill def even if Verify throws.
            GnarSkills.MegaSpecial.skillNameToken = "GNAR_NEVER_ADDED";
            try { GnarLanguage.Verify(); }
            finally { GnarSkills.MegaSpecial.skillNameToken = token; }
            // The last log line names only the swapped token, so registered tokens such as
            // GNAR_SKIN_1 are not reported.
            Assert.EndsWith("unregistered language tokens: GNAR_NEVER_ADDED", ManualLogSource.History.Last());
        }

        [Fact]
        public void SurvivorBodySkillsAndBuffsAreRegisteredAndALiveBodyRuns()
        {
            var survivor = SurvivorCatalog.allSurvivorDefs.Single(s => s.cachedName == "Gnar");
            var prefab = survivor.bodyPrefab;
            Assert.Same(prefab, BodyCatalog.FindBodyPrefab("GnarBody"));
            var body = prefab.GetComponent<CharacterBody>();
            Assert.Equal((110f, 33f, 12f, 7.2f), (body.baseMaxHealth, body.levelMaxHealth, body.baseDamage, body.baseMoveSpeed));
            Assert.NotNull(prefab.GetComponent<GnarRageController>());
            Assert.NotNull(prefab.GetComponent<GnarFormSync>());
            Assert.Equal(typeof(GnarDeath), prefab.GetComponent<CharacterDeathBehavior>().deathState.stateType);
            Assert.Equal(new Vector3(0f, 0f, -7.5f), prefab.GetComponent<CameraTargetParams>().cameraParams.data.idealLocalCameraPos.value);
            var model = prefab.GetComponent<ModelLocator>().modelTransform;
            Assert.NotNull(model.GetComponent<GnarModelController>());
            var hurtBox = model.Find("MainHurtbox").GetComponent<HurtBox>();
            // The body's main hurtbox must point back to the body's health component, or hits on
            // the model would not reach it.
            Assert.Same(hurtBox, model.GetComponent<HurtBoxGroup>().mainHurtBox);
            Assert.Same(prefab.GetComponent<HealthComponent>(), hurtBox.healthComponent);
            Assert.True(survivor.displayPrefab.GetComponent<GnarModelController>().isDisplay);
            // Assert.Same requires the lobby display and the body to share one skins array, not
            // equal copies.
            Assert.Same(model.GetComponent<ModelSkinController>().skins, survivor.displayPrefab.GetComponent<ModelSkinController>().skins);

            var names = new[] { "GnarBoomerang", "GnarHyper", "GnarHop", "GnarTransform", "GnarBoulder", "GnarWallop", "GnarCrunch", "GnarRoar" };
            Assert.All(names, n => Assert.NotNull(SkillCatalog.FindSkillDef(n)));
            Assert.IsType<GnarTransformSkillDef>(SkillCatalog.FindSkillDef("GnarTransform"));
            var locator = prefab.GetComponent<SkillLocator>();
            var slots = new[] { locator.primary, locator.secondary, locator.utility, locator.special };
            // The first four names are each slot's single variant; the other four are only checked
            // as catalog entries, not as slot skills.
            Assert.Equal(names.Take(4), slots.Select(s => s._skillFamily.variants.Single().skillDef.skillName));
            Assert.All(slots, s => Assert.Contains(s._skillFamily, SkillCatalog.allSkillFamilies));

            var buffs = new[] { "bdGnarRage", "bdGnarMega", "bdGnarHyper", "bdGnarCatch" }.Select(n => BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex(n))).ToArray();
            // Only the catch buff is hidden and only the rage buff can stack.
            Assert.Equal(new[] { false, false, false, true }, buffs.Select(b => b.isHidden));
            Assert.Equal(new[] { true, false, false, false }, buffs.Select(b => b.canStack));

            var gnar = Host.Gnar();
            // At level 10 max health is 110 + 33 × 9 = 407; the one-second step gives the body
            // time to recalculate its stats.
            gnar.level = 10f;
            Engine.Step(1f);
            Assert.Equal(407f, gnar.maxHealth);
            Assert.True(gnar.healthComponent.alive);
        }
    }
}
