/*
 * Drives Gnar's gameplay through the host: rage gain and decay, the Mini skills, the transform,
 * the Mega form and its skills, and death. Every damage event the server reports during a test
 * goes into hits, through a handler added in the constructor and removed in Dispose. Dealt filters
 * those events by victim and rounds them to two decimals, so they compare exactly with the
 * expected arrays. Several expected values are written as arithmetic; the comments trace them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GnarSurvivor.Model;
using GnarSurvivor.States;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Xunit;

namespace GnarSurvivor.Tests
{
    public class GameplayTests : HostTest
    {
        readonly List<DamageReport> hits = new List<DamageReport>();
        readonly Action<DamageReport> record;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test fills its own list; the stored
        /// delegate is what Dispose unsubscribes, so damage from later tests stays out of this
        /// list.
        /// </summary>
        public GameplayTests() { record = hits.Add; GlobalEventManager.onServerDamageDealt += record; }
        public override void Dispose() { GlobalEventManager.onServerDamageDealt -= record; base.Dispose(); }

        float[] Dealt(CharacterBody to) => hits.Where(h => h.victimBody == to).Select(h => (float)Math.Round(h.damageDealt, 2)).ToArray();

        static CharacterBody Mega()
        {
            var gnar = Host.Gnar();
            Host.Rage(gnar).ServerEnterMega();
            // The 0.1 s step lets the form switch finish before callers read stats or skills.
            Engine.Step(0.1f);
            return gnar;
        }

        [Fact]
        public void RageComesFromDealingDamageByTheFormulaAndZeroProcHitsGiveNone()
        {
            var gnar = Host.Gnar();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 30f), 1e6f);
            var rage = Host.Rage(gnar);
            // A hit for 3× Gnar's damage gives 2.2 + 3 × 0.35 = 3.25 rage.
            Host.Hit(enemy, gnar, gnar.damage * 3f);
            Assert.Equal(3.25f, rage.Rage, 3);
            // The 100× hit with proc coefficient 0.5 adds only 2.6, to 5.85, and a hit with proc
            // coefficient 0 adds nothing.
            Host.Hit(enemy, gnar, gnar.damage * 100f, 0.5f);
            Assert.Equal(5.85f, rage.Rage, 3);
            Host.Hit(enemy, gnar, gnar.damage, 0f);
            Assert.Equal(5.85f, rage.Rage, 3);
            // The buff count is the rage rounded: 5.85 shows as 6.
            Assert.Equal(6, gnar.GetBuffCount(GnarContent.RageBuff));
        }

        [Fact]
        public void RageFromTakingDamageIsClampedAndDamageOverTimeGivesLittle()
        {
            var gnar = Host.Gnar();
            gnar.baseMaxHealth = 1000f;
            gnar.RecalculateStats();
            gnar.healthComponent.health = 1000f;
            var enemy = Host.Enemy(new Vector3(0f, 0f, 30f));
            var rage = Host.Rage(gnar);
            // Against 1000 maximum health, the hits taken add 7.5 for 100 damage, 1.5 for 0.1, 28
            // for 600 and 1.5 for 200 of bleed.
            Host.Hit(gnar, enemy, 100f);
            Assert.Equal(7.5f, rage.Rage, 3);
            Host.Hit(gnar, enemy, 0.1f);
            Assert.Equal(9f, rage.Rage, 3);
            Host.Hit(gnar, enemy, 600f);
            Assert.Equal(37f, rage.Rage, 3);
            Host.Hit(gnar, enemy, 200f, 1f, DotController.DotIndex.Bleed);
            Assert.Equal(38.5f, rage.Rage, 3);
        }

        [Fact]
        public void RageWaitsFourSecondsThenDecaysAndIsPublishedRounded()
        {
            var gnar = Host.Gnar();
            var rage = Host.Rage(gnar);
            rage.Gain(50.4f);
            // For 3.9 s rage holds at 50.4, shown as 50; by 5 s it has fallen into 45 to 46, with
            // the buff still tracking the rounded value.
            Engine.Step(3.9f);
            Assert.Equal(50.4f, rage.Rage, 3);
            Assert.Equal(50, gnar.GetBuffCount(GnarContent.RageBuff));
            Engine.Step(1.1f);
            Assert.InRange(rage.Rage, 45f, 46f);
            Assert.Equal(Mathf.RoundToInt(rage.Rage), gnar.GetBuffCount(GnarContent.RageBuff));
        }

        [Fact]
        public void BoomerangFliesOutAndBackHitsOnBothLegsAndIsCaught()
        {
            var gnar = Host.Gnar();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 10f));
            var slots = gnar.skillLocator;
            // Emptying both stocks puts them on cooldown, so their remaining time can be read
            // after the 3 s the loop covers (150 × 0.02 s).
            slots.secondary.stock = 0;
            slots.utility.stock = 0;
            Assert.True(slots.primary.ExecuteIfReady());
            bool caught = false;
            float farthest = 0f;
            for (int i = 0; i < 150; i++)
            {
                Engine.Step(0.02f);
                caught |= gnar.HasBuff(GnarContent.CatchBuff);
                foreach (var p in ProjectileController.instancesList) farthest = Mathf.Max(farthest, p.transform.position.z);
            }
            // The boomerang hits the enemy on the way out (31.2) and again on the way back (19.2),
            // and no projectile remains after the catch.
            Assert.Equal(new[] { 31.2f, 19.2f }, Dealt(enemy));
            Assert.True(caught);
            Assert.Empty(ProjectileController.instancesList);
            Assert.InRange(farthest, 25f, 32f);
            Assert.Equal(7 - 3 - 0.75, slots.secondary.cooldownRemaining, 0.05);
            Assert.Equal(5 - 3 - 0.75, slots.utility.cooldownRemaining, 0.05);
            // Traced: 31.2 / 12 × 0.35 = 0.91 and 19.2 / 12 × 0.35 = 0.56, so (2.2 + 0.91 + 2.2 +
            // 0.56) × 0.8 + 4 = 8.696.
            Assert.Equal((2.2f + 31.2f / 12f * 0.35f + 2.2f + 19.2f / 12f * 0.35f) * 0.8f + 4f, Host.Rage(gnar).Rage, 2);
        }

        [Fact]
        public void BoomerangTurnsEarlyWhenTheGroundIsAhead()
        {
            var gnar = Host.Gnar();
            // Aiming about 17° down sends the boomerang into the ground, so its farthest z stays
            // within 1 to 8 instead of the 25 to 32 of a level throw.
            gnar.inputBank.aimDirection = new Vector3(0f, -0.3f, 1f).normalized;
            gnar.skillLocator.primary.ExecuteIfReady();
            float farthest = 0f;
            for (int i = 0; i < 100; i++)
            {
                Engine.Step(0.02f);
                foreach (var p in ProjectileController.instancesList) farthest = Mathf.Max(farthest, p.transform.position.z);
            }
            Assert.InRange(farthest, 1f, 8f);
        }

        [Fact]
        public void HyperSpeedsGnarUpStrengthensTheBoomerangAndBurstsEveryThirdHit()
        {
            var gnar = Host.Gnar();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 10f), 1e5f);
            Assert.True(gnar.skillLocator.secondary.ExecuteIfReady());
            Engine.Step(0.6f);
            Assert.True(gnar.HasBuff(GnarContent.HyperBuff));
            Assert.Equal(1.45f, gnar.attackSpeed, 3);
            Assert.Equal(9f, gnar.moveSpeed, 3);
            gnar.skillLocator.primary.ExecuteIfReady();
            Engine.Step(0.45f);
            // Under hyper the boomerang hits for 46.8, 1.5 times the 31.2 of a plain throw.
            Assert.Equal(46.8f, Dealt(enemy).Single());
            Host.Hit(enemy, gnar, 10f);
            Host.Hit(enemy, gnar, 10f);
            // That hit and the two 10-damage hits make three, so a burst follows; 8% of 100000
            // health exceeds the 6 × 12 = 72 cap, so it is 1.2 × 12 + 72 = 86.4.
            Assert.Equal(new[] { 46.8f, 10f, 10f, 86.4f }, Dealt(enemy));
            var small = Host.Enemy(new Vector3(0f, 0f, -10f), 500f);
            for (int i = 0; i < 3; i++) Host.Hit(small, gnar, 10f);
            // Below the cap (8% of 500 = 40 < 6 × 12 = 72): 1.2 × 12 + 40 = 54.4.
            Assert.Equal(new[] { 10f, 10f, 10f, 54.4f }, Dealt(small));
            // About 5.5 s after the cast, hyper has ended and attack speed is back to 1.
            Engine.Step(4.5f);
            Assert.False(gnar.HasBuff(GnarContent.HyperBuff));
            Assert.Equal(1f, gnar.attackSpeed, 3);
        }

        [Fact]
        public void HopBouncesOffAnEnemyUnderfootElseLandsWithTheWeakerBlastEvenOverACorpse()
        {
            var gnar = Host.Gnar();
            var under = Host.Enemy(new Vector3(0f, 0f, 16f));
            Assert.True(gnar.skillLocator.utility.ExecuteIfReady());
            Engine.Step(2.5f);
            // The enemy 16 ahead is under the hop's path and takes the bounce hit of 21.6.
            Assert.Equal(new[] { 21.6f }, Dealt(under));
            Host.Clear();

            gnar = Host.Gnar();
            var beside = Host.Enemy(new Vector3(2.5f, 0f, 20f));
            gnar.skillLocator.utility.ExecuteIfReady();
            Engine.Step(2.5f);
            // The enemy 2.5 to the side takes only the landing blast, 10.8, half the bounce hit,
            // and Gnar ends up grounded.
            Assert.Equal(new[] { 10.8f }, Dealt(beside));
            Assert.True(gnar.GetComponent<CharacterMotor>().isGrounded);
            Host.Clear();

            // A corpse's hurtbox is off, so nothing is underfoot: no bounce, the landing blast.
            gnar = Host.Gnar();
            var corpse = Host.Enemy(new Vector3(0f, 0f, 16f));
            beside = Host.Enemy(new Vector3(2.5f, 0f, 20f));
            // A hit with no attacker kills the first enemy, leaving its corpse on the path.
            Host.Hit(corpse, null, 1000f);
            gnar.skillLocator.utility.ExecuteIfReady();
            Engine.Step(2.5f);
            Assert.Equal(new[] { 10.8f }, Dealt(beside));
        }

        [Fact]
        public void GnarIsRefusedBelowFullRageThenStunsAndTurnsMega()
        {
            var gnar = Host.Gnar();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 5f));
            var special = gnar.skillLocator.special;
            // Below full rage the special refuses to run and shows the tired icon.
            Assert.False(special.ExecuteIfReady());
            Assert.Equal("gnartransformtired", special.skillDef.GetCurrentIcon(special).name);
            // 99.6 rage, short of 100 before rounding, already switches the icon and lets the
            // special run.
            Host.Rage(gnar).Gain(99.6f);
            Assert.Equal("gnartransform", special.skillDef.GetCurrentIcon(special).name);
            Assert.True(special.ExecuteIfReady());
            Engine.Step(1.2f);
            Assert.True(gnar.HasBuff(GnarContent.MegaBuff));
            // The transform's shockwave hits the enemy 5 ahead exactly once, for 36, with a 1 s
            // stun.
            var shockwave = hits.Single(h => h.victimBody == enemy);
            Assert.Equal(36f, shockwave.damageDealt, 2);
            Assert.Equal(DamageType.Stun1s, shockwave.damageInfo.damageType.damageType);
        }

        [Fact]
        public void MegaFormGivesStatsHealsOnHitSlowsGainsAndDrainsBackToMini()
        {
            var gnar = Mega();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 30f), 1e5f);
            var slots = gnar.skillLocator;
            var camera = gnar.GetComponent<CameraTargetParams>();
            // Mega reads as 250 maximum health, 60 armor, 18.6 damage and 6.84 move speed, with
            // all four skills swapped and one camera override.
            Assert.Equal((250f, 60f, 18.6f, 6.84f), (gnar.maxHealth, gnar.armor, (float)Math.Round(gnar.damage, 2), (float)Math.Round(gnar.moveSpeed, 2)));
            Assert.Equal(new[] { GnarSkills.MegaPrimary, GnarSkills.MegaSecondary, GnarSkills.MegaUtility, GnarSkills.MegaSpecial },
                         new[] { slots.primary.skillDef, slots.secondary.skillDef, slots.utility.skillDef, slots.special.skillDef });
            Assert.Equal(1, camera.overrideCount);

            Engine.Step(1f);
            gnar.healthComponent.health = 100f;
            float before = Host.Rage(gnar).Rage;
            Host.Hit(enemy, gnar, 18.6f);
            // A hit of 18.6 heals Gnar from 100 to 103 and adds (2.2 + 0.35) × 0.6 = 1.53 rage.
            Assert.Equal(103f, gnar.healthComponent.health, 2);
            Assert.Equal(before + (2.2f + 0.35f) * 0.6f, Host.Rage(gnar).Rage, 2);

            // 13 s later Mega has drained back to Mini: no Mega buff, zero rage stacks, the Mini
            // skills, no camera override and 110 maximum health.
            Engine.Step(13f);
            Assert.False(gnar.HasBuff(GnarContent.MegaBuff));
            Assert.Equal(0, gnar.GetBuffCount(GnarContent.RageBuff));
            Assert.Same(GnarSkills.MiniPrimary, slots.primary.skillDef);
            Assert.Same(GnarSkills.MiniSpecial, slots.special.skillDef);
            Assert.Equal(0, camera.overrideCount);
            Assert.Equal(110f, gnar.maxHealth);
        }

        [Fact]
        public void BoulderShowsTheRockInTheWindupAndExplodesWhereItLands()
        {
            var gnar = Mega();
            // The rock under the Mega right hand is hidden at rest, shown 0.1 s into the throw and
            // hidden again by 0.6 s.
            var rock = GnarModelController.Of(gnar).mega.Joint("R_Hand").Find("rock").gameObject;
            var enemy = Host.Enemy(new Vector3(5f, 0f, 26f));
            Assert.False(rock.activeSelf);
            gnar.skillLocator.primary.ExecuteIfReady();
            Engine.Step(0.1f);
            Assert.True(rock.activeSelf);
            Engine.Step(0.5f);
            Assert.False(rock.activeSelf);
            Engine.Step(1.5f);
            Assert.Empty(ProjectileController.instancesList);
            // The last big explosion spawned marks where the boulder came down; its height matches
            // 0 at zero decimal places.
            var blast = EffectManager.spawned.Last(e => e.prefab == Projectiles.GnarProjectiles.ExplosionBig).data.origin;
            Assert.Equal(0f, blast.y, 0);
            // From 1.4 up, 1.2 ahead at 58 tilted up 3°: vy 3.04, vz 57.92; 1.4 + 3.04t - 15t² = 0 at t 0.423 s, so z 1.2 + 57.92 × 0.423 = 25.7, give or take a 0.02 s step.
            Assert.Equal(25.7, blast.z, 1.5);
            // The enemy 5 to the side of the landing point near z 26 is hit once, for 104.16.
            Assert.Equal(new[] { 104.16f }, Dealt(enemy));
        }

        [Fact]
        public void WallopRoarAndCrunchHitWhereTheyLand()
        {
            var gnar = Mega();
            var near = Host.Enemy(new Vector3(0f, 0f, 5f), 1e5f);
            var far = Host.Enemy(new Vector3(0f, 0f, 16f), 1e5f);
            gnar.skillLocator.secondary.ExecuteIfReady();
            Engine.Step(1.1f);
            gnar.skillLocator.special.ExecuteIfReady();
            Engine.Step(1.2f);
            // Wallop and then Roar both land on the near enemy, for 111.6 and 167.4, each with a 1
            // s stun, while the enemy 16 ahead is out of reach.
            Assert.Equal(new[] { 111.6f, 167.4f }, Dealt(near));
            Assert.All(hits, h => Assert.Equal(DamageType.Stun1s, h.damageInfo.damageType.damageType));
            Assert.Empty(Dealt(far));
            gnar.skillLocator.utility.ExecuteIfReady();
            Engine.Step(2f);
            // Crunch carries Gnar to land between z 14 and 18, hitting the far enemy once for
            // 78.12.
            Assert.Equal(new[] { 78.12f }, Dealt(far));
            Assert.InRange(gnar.transform.position.z, 14f, 18f);
        }

        [Fact]
        public void DeathPlaysAndHoldsTheDeathClip()
        {
            var gnar = Host.Gnar();
            Host.Hit(gnar, Host.Enemy(new Vector3(0f, 0f, 5f)), 1000f);
            Engine.Step(5f);
            // 5 s after a lethal hit, the Body state machine is in GnarDeath and the driver holds
            // the death clip as its action.
            Assert.IsType<GnarDeath>(EntityStateMachine.FindByCustomName(gnar.gameObject, "Body").state);
            var driver = GnarModelController.Of(gnar).driver;
            Assert.Equal("death", driver.CurrentClipName);
            Assert.True(driver.IsActionPlaying);
        }
    }
}
