/*
 * Holds the skill states for the mega form. Each one plays its clip and triggers a single hit or
 * projectile at a fixed fraction of its duration, using a bool so it fires once. The authority
 * applies damage and ends the state, while effects and sounds play on every instance. GnarCrunch
 * reuses GnarHop's flight and swaps in mega values and its own landing blast.
 */
using EntityStates;
using GnarSurvivor.Audio;
using GnarSurvivor.Model;
using GnarSurvivor.Projectiles;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using R2API;
using UnityEngine.Networking;

namespace GnarSurvivor.States
{
	// Q — GIANT BOULDER TOSS
	public class GnarBoulderToss : GnarSkillState
	{
		float fireTime;
		bool fired;

		public override void OnEnter()
		{
			base.OnEnter();
			// Attack speed shortens the throw down to a 0.5 s minimum. At speed 1 it lasts 0.95 s
			// and releases at 0.4275 s; at speed 2 it clamps to 0.5 s and releases at 0.225 s.
			duration = Mathf.Max(0.5f, 0.95f / attackSpeedStat);
			fireTime = duration * 0.45f;
			Anim("spell1", duration, 0.06f);
			StartAimMode(GetAimRay(), 2f, false);
			// The held rock prop shows during the windup and is hidden at release, and again in
			// OnExit in case the state is interrupted first.
			if (gmc && gmc.Active != null) gmc.Active.SetPropVisible("rock", true);
			GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarBigQ_OnCast");
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!fired && fixedAge >= fireTime)
			{
				fired = true;
				if (gmc && gmc.Active != null) gmc.Active.SetPropVisible("rock", false);
				if (isAuthority)
				{
					Ray aim = GetAimRay();
					// The aim is rotated 3° about the horizontal axis perpendicular to it, which
					// in Unity's left-handed rotation tilts the throw upward.
					Vector3 d = Quaternion.AngleAxis(-3f, Vector3.Cross(Vector3.up, aim.direction)) * aim.direction;
					// The boulder spawns 1.2 units ahead of the aim origin with 5.6× base damage
					// and 1200 force.
					ProjectileManager.instance.FireProjectile(GnarProjectiles.Boulder, aim.origin + aim.direction * 1.2f, Util.QuaternionSafeLookRotation(d), gameObject, damageStat * 5.6f, 1200f, RollCrit());
					GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarBigQ_OnMissileLaunch", false, 0f, 1.1f);
				}
			}
			if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
		}

		public override void OnExit() { if (gmc && gmc.Active != null) gmc.Active.SetPropVisible("rock", false); base.OnExit(); }
		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.PrioritySkill; }
	}

	// W — SMASH (GnarBig Wallop): slow ground slam with a wide stun AOE
	public class GnarWallop : GnarSkillState
	{
		bool hit;

		public override void OnEnter()
		{
			base.OnEnter();
			// At attack speed 1 the slam lasts 1 s and hits at 0.42 s; the duration never drops
			// below 0.6 s.
			duration = Mathf.Max(0.6f, 1f / attackSpeedStat);
			Anim("spell2", duration, 0.06f);
			StartAimMode(GetAimRay(), 1.5f, true);
			GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarBigW_OnCast");
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Zeroing moveDirection every tick roots the character for the whole slam.
			if (characterMotor) characterMotor.moveDirection = Vector3.zero;
			if (!hit && fixedAge >= duration * 0.42f)
			{
				hit = true;
				// The impact point is 4.5 units ahead along the flat aim, so enemies right behind
				// the character are outside the 6.5 radius.
				Vector3 pos = transform.position + FlatAim() * 4.5f + Vector3.up * 0.3f;
				if (isAuthority) Blast(pos, 6.5f, 6f, new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Secondary), 2400f, 400f);
				GnarProjectiles.SpawnEffect(GnarProjectiles.ExplosionQuick, pos, 2.2f);
				GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarBigW_hit2");
			}
			if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Pain; }
	}

	// E — MEGA CRUNCH (GnarBig Hop): the mega leap with a big landing AOE
	public class GnarCrunch : GnarHop
	{
		protected override float Forward { get { return 14f; } }
		protected override float Up { get { return 17f; } }
		protected override float Radius { get { return 6.5f; } }
		protected override float Coefficient { get { return 4.2f; } }
		protected override DamageTypeCombo Type { get { return new DamageTypeCombo(DamageType.SlowOnHit, DamageTypeExtended.Generic, DamageSource.Utility); } }
		protected override string StartClip { get { return "spell3"; } }
		protected override string BounceClip { get { return "spell3"; } }
		protected override bool CanBounce { get { return false; } }
		protected override float Force { get { return 2200f; } }
		protected override string CastEvent { get { return "Play_sfx_Gnar_GnarBigE_OnCast"; } }
		protected override string CastVoice { get { return null; } }
		/// <summary>
		/// Replaces the base Land completely. Since CanBounce is false, every landing reaches this
		/// full-radius, full-coefficient blast.
		/// </summary>
		protected override void Land()
		{
			Blast(transform.position + Vector3.down * 0.8f, Radius, Coefficient, Type, Force, 500f);
			GnarProjectiles.SpawnEffect(GnarProjectiles.ExplosionBig, transform.position + Vector3.down * 0.8f, Radius * 0.6f);
			GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarBigE_hit");
		}
	}

	// R — FRENZIED ROAR: short AOE roar (ground-safe sound: event on the CHARACTER, not the model)
	public class GnarRoar : GnarSkillState
	{
		bool done;

		public override void OnEnter()
		{
			base.OnEnter();
			duration = 1.05f;
			Anim("spell4", duration, 0.06f);
			GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarR_hit");
			GnarAudio.Play(gameObject, "Play_vo_GnarBig_Attack2DGeneral", true, 2f);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (characterMotor) characterMotor.moveDirection = Vector3.zero;
			// The roar hits at 0.42 s with radius 14 and coefficient 9, and the character is held
			// in place the whole time.
			if (!done && fixedAge >= duration * 0.4f)
			{
				done = true;
				if (isAuthority) Blast(transform.position, 14f, 9f, new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special), 3500f, 900f);
				GnarProjectiles.SpawnEffect(GnarProjectiles.ExplosionBig, transform.position, 7f);
			}
			if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
	}
}
