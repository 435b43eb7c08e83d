/*
 * Channels a one-second windup into the mega form. At 55% of the duration the server switches the
 * rage controller to mega and the authority fires a stunning shockwave, while every instance plays
 * the effect and the sound. The state cannot be interrupted by anything below death.
 */
using EntityStates;
using GnarSurvivor.Audio;
using GnarSurvivor.Projectiles;
using RoR2;
using RoR2.Networking;
using UnityEngine;
using R2API;
using UnityEngine.Networking;

namespace GnarSurvivor.States
{
	// R — shockwave, then become the giant.
	public class GnarTransform : GnarSkillState
	{
		bool done;

		public override void OnEnter()
		{
			base.OnEnter();
			duration = 1f;
			Anim("channel_wndup", duration, 0.06f);
			// play the sounds on the CHARACTER, never on the model
			GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarR_OnCast");
			GnarAudio.Play(gameObject, "Play_vo_GnarBig_Attack2DGeneral", true, 2f);
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// The character is held in place every tick throughout the channel.
			if (characterMotor) characterMotor.moveDirection = Vector3.zero;
			if (!done && fixedAge >= duration * 0.55f)
			{
				done = true;
				if (NetworkServer.active)
				{
					GnarRageController rage = characterBody.GetComponent<GnarRageController>();
					// Only the server changes form, so a body without a GnarRageController still
					// gets the shockwave but stays in its current form.
					if (rage) rage.ServerEnterMega();
				}
				if (isAuthority) Blast(transform.position, 10f, 3f, new DamageTypeCombo(DamageType.Stun1s, DamageTypeExtended.Generic, DamageSource.Special), 1800f, 600f);
				GnarProjectiles.SpawnEffect(GnarProjectiles.ExplosionBig, transform.position, 5f);
				GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarTransform_OnBuffActivate");
			}
			if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
		}

		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
	}
}
