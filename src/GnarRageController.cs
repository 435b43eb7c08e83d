/*
 * Keeps a server-side rage value between 0 and MaxRage and applies the hit effects, healing and
 * stat bonuses of Gnar's two forms. GnarRageController hears every server damage report: hits Gnar
 * deals and hits he takes feed Gain, FixedUpdate drains rage in mega form and decays it after four
 * quiet seconds, and Publish mirrors the rounded value into the rage buff count. ServerEnterMega
 * and ServerExitMega add and remove the mega buff. GnarFormSync watches that buff on each instance
 * to swap the skill overrides and camera. GnarStats turns the mega and hyper buffs into stat
 * changes.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace GnarSurvivor
{
    // Server-only. Rage drives Gnar's resource and his two forms.
    public sealed class GnarRageController : MonoBehaviour
    {
        /// <summary>
        /// Upper clamp for rage, and the rage buff count GnarTransformSkillDef requires before the
        /// transform can run.
        /// </summary>
        public const float MaxRage = 100f;
        CharacterBody body;
        float rage;
        /// <summary>
        /// Time.time of the last Gain call; out-of-mega decay waits until more than 4 seconds have
        /// passed since it.
        /// </summary>
        float lastCombat;
        /// <summary>
        /// Earliest Time.time for the next mega on-hit heal, so that heal lands at most once per
        /// 0.35 seconds.
        /// </summary>
        float nextMegaHeal;
        /// <summary>
        /// Starting at -1 makes the first Publish always write, even when rage rounds to 0.
        /// </summary>
        private int shownRage = -1; // last integer rage published to the buff
        /// <summary>
        /// Hits landed per victim GameObject while the hyper buff is up; the third hit on one
        /// victim triggers a burst.
        /// </summary>
        readonly Dictionary<GameObject, int> hyperHits = new Dictionary<GameObject, int>();

        public float Rage => rage;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            // The event is static and reports every damage event in the run, so OnDamage filters
            // by this body, and OnDestroy must unsubscribe.
            GlobalEventManager.onServerDamageDealt += OnDamage;
        }

        void OnDestroy()
        {
            GlobalEventManager.onServerDamageDealt -= OnDamage;
        }

        void OnDamage(DamageReport r)
        {
            if (!NetworkServer.active || !body) return;
            // Gnar dealing damage to another body; hits on himself fall through to neither branch.
            if (r.attackerBody == body && r.victimBody != body)
            {
                float proc = Mathf.Clamp01(r.damageInfo.procCoefficient);
                if (proc <= 0f) return;
                // Example at proc 1 with damageDealt twice body.damage: 2 × 0.35 = 0.7, so 2.2 +
                // 0.7 = 2.9 rage before Gain's multipliers. The bonus caps at 3, so one hit gives
                // at most 5.2 × proc. A proc of 0 returns above, skipping hyper counting and the
                // heal too.
                Gain((2.2f + Mathf.Min(3f, r.damageDealt / Mathf.Max(1f, body.damage) * .35f)) * proc);
                // Needs a victim body; the burst this fires has procCoefficient 0, so its own
                // damage report returns early and neither adds rage nor counts toward another
                // burst.
                if (body.HasBuff(GnarContent.HyperBuff) && r.victimBody)
                {
                    GameObject key = r.victimBody.gameObject;
                    // An unseen victim reads as 0, so its first hit stores 1.
                    hyperHits.TryGetValue(key, out int hits); hits++;
                    if (hits >= 3)
                    {
                        hyperHits[key] = 0;
                        new BlastAttack()
                        {
                            attacker = body.gameObject, inflictor = body.gameObject,
                            teamIndex = body.teamComponent.teamIndex, position = r.victimBody.corePosition,
                            radius = 2.5f, baseDamage = body.damage * 1.2f +
                                Mathf.Min(r.victimBody.maxHealth * 0.08f, body.damage * 6f),
                            damageType = DamageTypeCombo.GenericSecondary, procCoefficient = 0f,
                            falloffModel = BlastAttack.FalloffModel.None,
                            attackerFiltering = AttackerFiltering.NeverHitSelf
                        }.Fire();
                        Audio.GnarAudio.Play(body.gameObject, "Play_sfx_Gnar_GnarBasicAttack2_OnHit");
                    }
                    else hyperHits[key] = hits;
                    // Bounds the map: once more than 32 victims are tracked, every count is
                    // dropped, including partial counts on live targets.
                    if (hyperHits.Count > 32) hyperHits.Clear();
                }
                // Each qualifying hit in mega form heals 1.2% of max health, throttled by
                // nextMegaHeal.
                if (body.HasBuff(GnarContent.MegaBuff) && body.healthComponent && Time.time >= nextMegaHeal)
                {
                    nextMegaHeal = Time.time + .35f;
                    body.healthComponent.Heal(body.maxHealth * .012f, new ProcChainMask(), true);
                }
            }
            else if (r.victimBody == body && r.attackerBody != body)
            {
                // Example: a hit for 10% of max health gives 0.1 × 100 × 0.75 = 7.5 rage. Any hit
                // gives at least 1.5, and one hit gives at most 28, reached at about 37% of max
                // health.
                float tanked = Mathf.Clamp(r.damageDealt / Mathf.Max(1f, body.maxHealth) * MaxRage * .75f, 1.5f, 28f);
                // Damage-over-time ticks give only 1.5 each, however large.
                if (r.dotType != DotController.DotIndex.None) tanked = Mathf.Min(tanked, 1.5f);
                Gain(tanked);
            }
        }

        /// <summary>
        /// Also callable from outside OnDamage; any amount is scaled, clamped into 0 to MaxRage,
        /// and refreshes lastCombat even when rage is already full.
        /// </summary>
        public void Gain(float amount)
        {
            if (!NetworkServer.active) return;
            bool inMega = body.HasBuff(GnarContent.MegaBuff);
            // Example: a raw 5 in mega form with a multiplier of 1 adds 3.
            amount *= GnarPlugin.RageGainMultiplier.Value * (inMega ? 0.6f : 1f);
            rage = Mathf.Clamp(rage + amount, 0f, MaxRage);
            lastCombat = Time.time;
            Publish();
        }

        /// <summary>
        /// Does not read rage itself; the full-rage gate lives in GnarTransformSkillDef. Refills
        /// rage, which FixedUpdate then drains, and heals 25% of max health. Does nothing when
        /// already in mega form.
        /// </summary>
        public void ServerEnterMega()
        {
            if (!NetworkServer.active || body.HasBuff(GnarContent.MegaBuff)) return;
            rage = MaxRage;
            body.AddBuff(GnarContent.MegaBuff);
            if (body.healthComponent) body.healthComponent.Heal(body.maxHealth * .25f, new ProcChainMask(), true);
            Publish();
        }

        /// <summary>
        /// Empties rage on leaving mega form, so the decay branch has nothing left to act on.
        /// </summary>
        public void ServerExitMega()
        {
            if (!NetworkServer.active || !body.HasBuff(GnarContent.MegaBuff)) return;
            body.RemoveBuff(GnarContent.MegaBuff);
            rage = 0;
            Publish();
        }

        /// <summary>
        /// In mega form rage only drains and cannot decay. Outside it, rage decays only after 4
        /// seconds without a Gain call.
        /// </summary>
        void FixedUpdate()
        {
            if (!NetworkServer.active || !body) return;
            if (body.HasBuff(GnarContent.MegaBuff))
            {
                rage = Mathf.Max(0f, rage - GnarPlugin.RageDrainMegaPerSecond.Value * Time.fixedDeltaTime);
                // ServerExitMega already publishes, so the tick stops here.
                if (rage <= 0f) { ServerExitMega(); return; }
                Publish();
                return;
            }
            if (rage > 0f && Time.time - lastCombat > 4f)
            {
                rage = Mathf.Max(0f, rage - GnarPlugin.RageDecayPerSecond.Value * Time.fixedDeltaTime);
                Publish();
            }
        }

        /// <summary>
        /// RoundToInt means a rage of 99.6 publishes as 100, which already meets the transform's
        /// full-rage check.
        /// </summary>
        void Publish()
        {
            // sync the buff count only when the rounded rage changes
            int wanted = Mathf.RoundToInt(rage);
            if (wanted == shownRage) return;
            shownRage = wanted;
            // The buff count is the value clients and GnarTransformSkillDef read, since the rage
            // field only changes on the server.
            body.SetBuffCount(GnarContent.RageBuff.buffIndex, wanted);
        }
    }

    // swaps the mega skill overrides and the camera when the form changes
    public sealed class GnarFormSync : MonoBehaviour
    {
        CharacterBody body;
        SkillLocator locator;
        CameraTargetParams ctp;
        /// <summary>
        /// Handle of the active mega camera override; default when none is applied.
        /// </summary>
        CameraTargetParams.CameraParamsOverrideHandle megaCam;
        /// <summary>
        /// The form whose skill overrides are currently set, so each transition is applied once
        /// rather than every tick.
        /// </summary>
        bool applied;
        /// <summary>
        /// Catch buff state from the previous tick, for detecting the moment the buff appears.
        /// </summary>
        bool hadCatch;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            locator = GetComponent<SkillLocator>();
            ctp = GetComponent<CameraTargetParams>();
        }

        void FixedUpdate()
        {
            if (!body || !locator) return;
            // Only the authority detects the catch. On the tick the catch buff appears, the
            // secondary and utility recharges each advance by 0.75 seconds.
            if (body.hasEffectiveAuthority)
            {
                bool catching = body.HasBuff(GnarContent.CatchBuff);
                if (catching && !hadCatch)
                {
                    if (locator.secondary) locator.secondary.RunRecharge(.75f);
                    if (locator.utility) locator.utility.RunRecharge(.75f);
                    Audio.GnarAudio.Play("Play_sfx_Gnar_GnarQCatch_hit");
                }
                hadCatch = catching;
            }
            // Runs on every instance, because each one sets skill overrides on its own copy of the
            // skill slots.
            bool mega = body.HasBuff(GnarContent.MegaBuff);
            if (mega == applied) return;
            applied = mega;
            if (!mega) Audio.GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarTransformBack_buffactivate");
            // The camera override only matters to the controlling player, so only the authority
            // sets it.
            if (body.hasEffectiveAuthority && ctp) SetMegaCamera(mega);
            Set(locator.primary, GnarSkills.MegaPrimary, mega);
            Set(locator.secondary, GnarSkills.MegaSecondary, mega);
            Set(locator.utility, GnarSkills.MegaUtility, mega);
            Set(locator.special, GnarSkills.MegaSpecial, mega);
        }

        // the mega form pulls the camera farther back and higher; removed again on exit
        void SetMegaCamera(bool on)
        {
            // Any existing override is removed first, so at most one is active; both removal and
            // addition blend over 0.6 seconds.
            if (megaCam.isValid) { ctp.RemoveParamsOverride(megaCam, 0.6f); megaCam = default; }
            if (!on) return;
            var cam = ctp.cameraParams ? ctp.cameraParams.data : CharacterCameraParamsData.basic;
            // Example: MegaUnitScale 0.0085 gives k = 1, a pivot 1.9 up and the camera 12.5 back;
            // 0.017 gives k = 2, so 3.8 and 25. k stays between 0.75 and 3.
            float k = Mathf.Clamp(GnarPlugin.MegaUnitScale.Value / 0.0085f, 0.75f, 3f);
            cam.pivotVerticalOffset = new HG.BlendableTypes.BlendableFloat { value = 1.9f * k, alpha = 1f };
            cam.idealLocalCameraPos = new HG.BlendableTypes.BlendableVector3
            { value = new Vector3(0f, 0f, -12.5f * k), alpha = 1f };
            megaCam = ctp.AddParamsOverride(new CameraTargetParams.CameraParamsOverrideRequest
            { cameraParamsData = cam, priority = 10f }, 0.6f);
        }

        /// <summary>
        /// Drops the camera override with no blend and clears any applied overrides, so a disabled
        /// component leaves no mega skills behind.
        /// </summary>
        void OnDisable()
        {
            if (megaCam.isValid && ctp) { ctp.RemoveParamsOverride(megaCam, 0f); megaCam = default; }
            if (!applied || !locator) return;
            applied = false;
            Set(locator.primary, GnarSkills.MegaPrimary, false);
            Set(locator.secondary, GnarSkills.MegaSecondary, false);
            Set(locator.utility, GnarSkills.MegaUtility, false);
            Set(locator.special, GnarSkills.MegaSpecial, false);
        }

        /// <summary>
        /// Passing this as the source pairs each set with its unset at the same Contextual
        /// priority; a missing slot or def is skipped.
        /// </summary>
        void Set(GenericSkill slot, SkillDef def, bool on)
        {
            if (!slot || !def) return;
            if (on) slot.SetSkillOverride(this, def, GenericSkill.SkillOverridePriority.Contextual);
            else slot.UnsetSkillOverride(this, def, GenericSkill.SkillOverridePriority.Contextual);
        }
    }

    // stat bonuses of the mega and hyper buffs
    static class GnarStats
    {
        /// <summary>
        /// Each call adds another handler, so it must run once.
        /// </summary>
        public static void Hook()
        {
            R2API.RecalculateStatsAPI.GetStatCoefficients += OnStats;
        }

        static void OnStats(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (!sender) return;
            if (sender.HasBuff(GnarContent.MegaBuff))
            {
                // Example at level 5: 140 + 35 × 4 = 280 extra base health.
                args.baseHealthAdd += 140f + 35f * (sender.level - 1f);
                args.armorAdd += 60;
                args.damageMultAdd += 0.55f;
                args.moveSpeedMultAdd -= 0.05f;
            }
            // Checked separately from mega, so both buffs can stack; together they give a net
            // +0.20 move speed multiplier.
            if (sender.HasBuff(GnarContent.HyperBuff))
            {
                args.attackSpeedMultAdd += 0.45f;
                args.moveSpeedMultAdd += 0.25f;
            }
        }
    }
}
