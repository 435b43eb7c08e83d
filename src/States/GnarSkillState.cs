/*
 * Provides the shared base for Gnar's skill states plus the boomerang throw and hyper states.
 * GnarSkillState finds the model controller on enter and gives subclasses helpers for animation,
 * flat aiming, an area blast and a check for a hostile body underfoot. Each subclass sets duration
 * in OnEnter and, on the authority only, returns to the main state once fixedAge reaches it.
 */
using EntityStates;
using GnarSurvivor.Audio;
using GnarSurvivor.Model;
using GnarSurvivor.Projectiles;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace GnarSurvivor.States
{
    public abstract class GnarSkillState : BaseSkillState
    {
        /// <summary>
        /// May be null when the model has no controller; Anim and StopAnim check it.
        /// </summary>
        protected GnarModelController gmc;
        protected float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            gmc = GnarModelController.Of(GetModelTransform());
        }

        /// <summary>
        /// Does nothing without a controller or driver, so states still run without animation.
        /// </summary>
        protected void Anim(string clip, float seconds, float blend = 0.06f, float start = 0f)
        {
            if (gmc && gmc.driver) gmc.driver.PlayAction(clip, seconds, blend, start);
        }

        protected void StopAnim()
        {
            if (gmc && gmc.driver) gmc.driver.CancelAction();
        }

        /// <summary>
        /// Example: aiming straight down zeroes the whole vector, which falls under the 0.01
        /// threshold, so the body's forward is used. Any horizontal part shorter than 0.1 falls
        /// back the same way.
        /// </summary>
        protected Vector3 FlatAim()
        {
            var dir = GetAimRay().direction;
            dir.y = 0f;
            return dir.sqrMagnitude < .01f ? transform.forward : dir.normalized;
        }

        /// <summary>
        /// Damage is damageStat × coefficient with no falloff, crit is rolled per call, and upForce
        /// becomes a purely upward bonus force.
        /// </summary>
        protected void Blast(Vector3 pos, float radius, float coefficient, DamageTypeCombo type,
                             float force, float upForce = 0f, float proc = 1f)
        {
            new BlastAttack()
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = pos,
                radius = radius,
                baseDamage = damageStat * coefficient,
                baseForce = force,
                bonusForce = Vector3.up * upForce,
                crit = RollCrit(),
                damageType = type,
                falloffModel = BlastAttack.FalloffModel.None,
                procCoefficient = proc,
                damageColorIndex = DamageColorIndex.Default,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        // small overlap sphere just under the unit - true while standing on a body
        static readonly Collider[] overlapBuffer = new Collider[16];

        /// <summary>
        /// Checks a sphere of radius 1 centred 0.75 below the body. The shared buffer holds 16, so
        /// at most 16 colliders are examined; Gnar's own body is skipped and the friendly-fire
        /// rules decide team hits.
        /// </summary>
        protected bool EnemyUnderfoot()
        {
            var at = transform.position + Vector3.down * .75f;
            int hits = Physics.OverlapSphereNonAlloc(at, 1f, overlapBuffer, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < hits; i++)
            {
                var hb = overlapBuffer[i].GetComponent<HurtBox>();
                if (hb && hb.healthComponent && hb.healthComponent.body != characterBody
                    && FriendlyFireManager.ShouldSplashHitProceed(hb.healthComponent, GetTeam())) return true;
            }
            return false;
        }

        /// <summary>
        /// Other skill states can be interrupted only by a state of Skill priority or higher.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    public class GnarBoomerangThrow : GnarSkillState
    {
        private float fireTime;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: at attack speed 1 the throw lasts 0.62 seconds and fires at 0.186. At
            // attack speed 3 it would be 0.207 but is floored to 0.3, firing at 0.09.
            duration = Mathf.Max(0.3f, 0.62f / attackSpeedStat);
            fireTime = duration * 0.3f;
            Anim("spell1", duration);
            StartAimMode(GetAimRay(), 1.5f);
            GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarQ_OnCast", pitch: 0.9f);
            GnarAudio.Play(gameObject, "Play_vo_Gnar_GnarQ_cast3D", true, 3.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // fired is set on every instance so this step runs once, but only the authority spawns
            // the projectile.
            if (!fired && fixedAge >= fireTime)
            {
                fired = true;
                if (isAuthority)
                {
                    var ray = GetAimRay();
                    // The hyper buff raises the coefficient to 3.9.
                    float d = 2.6f * (characterBody.HasBuff(GnarContent.HyperBuff) ? 1.5f : 1f);
                    ProjectileManager.instance.FireProjectile(
                        GnarProjectiles.Boomerang, ray.origin + ray.direction * 0.9f,
                        Util.QuaternionSafeLookRotation(ray.direction), gameObject,
                        damageStat * d, 0f, RollCrit());
                    GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarQMissile_OnMissileLaunch", pitch: 0.9f);
                }
            }
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// Overrides the base so the throw can be cut short only by PrioritySkill states or higher.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    public class GnarHyper : GnarSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            duration = 0.5f;
            Anim("idle_tantrum", duration);
            // The buff is added only on the server; the sounds and the effect play on every
            // instance.
            if (NetworkServer.active)
                characterBody.AddTimedBuff(GnarContent.HyperBuff, 5f);
            GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarBasicAttack2_OnCast");
            GnarAudio.Play(gameObject, "Play_vo_Gnar_GnarBasicAttack2_cast3D", true, 5f);
            GnarProjectiles.SpawnEffect(GnarProjectiles.LandImpact, transform.position, 1.5f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
                outer.SetNextStateToMain();
        }
    }
}
