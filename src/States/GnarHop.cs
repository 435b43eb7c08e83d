using EntityStates;
using GnarSurvivor.Audio;
using GnarSurvivor.Projectiles;
using RoR2;
using UnityEngine;
using R2API;
using UnityEngine.Networking;

namespace GnarSurvivor.States
{
	// E — mini: short LINEAR hop with a bounce off enemies (staccato!). mega: long arcing leap + AOE on land.
	public class GnarHop : GnarSkillState
	{
		protected virtual float Forward { get { return 20f; } }
		protected virtual float Up { get { return 15f; } }
		protected virtual float Radius { get { return 3.6f; } }
		protected virtual float Coefficient { get { return 1.8f; } }
		protected virtual DamageTypeCombo Type { get { return DamageTypeCombo.GenericUtility; } }
		protected virtual string StartClip { get { return "spell3_jump"; } }
		protected virtual string BounceClip { get { return "spell3_bounce"; } }
		protected virtual string CastEvent { get { return "Play_sfx_Gnar_GnarE_OnCast"; } }
		protected virtual string CastVoice { get { return "Play_vo_Gnar_GnarE_cast3D"; } }
		protected virtual bool CanBounce { get { return true; } }
		protected virtual float Force { get { return 600f; } }

		bool bounced;
		bool landed;
		Vector3 dir;
		float launchSpeed;

		public override void OnEnter()
		{
			base.OnEnter();
			duration = 2.2f;
			Anim(StartClip, 0.85f, 0.06f);
			if (isAuthority)
			{
				// With no meaningful move input (squared length 0.1 or less) the hop follows the
				// flat aim, and the vertical part is removed in both cases.
				dir = inputBank.moveVector.sqrMagnitude > 0.1f ? inputBank.moveVector.normalized : FlatAim();
				dir.y = 0f;
				dir.Normalize();
				if (characterDirection) characterDirection.forward = dir;
				characterMotor.Motor.ForceUnground();
				Vector3 v = characterMotor.velocity; v.y = 0f;
				// Jumping while already moving keeps 80% of the current horizontal velocity. From
				// a standstill the horizontal speed is 20; running forward at 7 gives 20+5.6=25.6.
				characterMotor.velocity = dir * Forward + v * 0.8f + Vector3.up * Up;
				// launchSpeed stays 0 on non-authority instances, and FixedUpdate returns early
				// there anyway.
				launchSpeed = new Vector2(characterMotor.velocity.x, characterMotor.velocity.z).magnitude;
				GnarAudio.Play(CastEvent);
				GnarAudio.Play(CastVoice, true, 6f);
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!isAuthority) return;
			// in air: never let horizontal speed drop below the launch speed (keeps the hop going forward)
			if (characterMotor)
			{
				if (!characterMotor.isGrounded && launchSpeed > 0.01f)
				{
				    Vector3 velocity = characterMotor.velocity;
				    float horizontalSpeed = new Vector2(velocity.x, velocity.z).magnitude;
				    if (horizontalSpeed < launchSpeed)
				    {
				        // If horizontal speed is near zero it cannot be scaled up, so the hop
				        // direction is rebuilt from dir.
				        if (horizontalSpeed > 0.01f) { float scale = launchSpeed / horizontalSpeed; velocity.x *= scale; velocity.z *= scale; }
				        else { velocity.x = dir.x * launchSpeed; velocity.z = dir.z * launchSpeed; }
				        characterMotor.velocity = velocity;
				    }
				}

				// bounce when landing on a TARGET (mini E). Mega leap is one single hop — lands for real.
				if (fixedAge > 0.15f && characterMotor.velocity.y < 0f && !bounced && CanBounce && EnemyUnderfoot())
				{
					bounced = true;
					characterMotor.Motor.ForceUnground();
					characterMotor.velocity = new Vector3(characterMotor.velocity.x, Up * 1.05f, characterMotor.velocity.z);
					Anim(BounceClip, 0.7f, 0.06f);
					GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarE_hit_friend");
					Blast(transform.position + Vector3.down * 0.6f, Radius, Coefficient, Type, Force);
					GnarProjectiles.SpawnEffect(GnarProjectiles.ExplosionQuick, transform.position + Vector3.down * 0.6f, Radius * 0.5f);
					// The return skips the landing check on the bounce tick, so the bounce and a
					// landing never resolve in the same step.
					return;
				}

				// The 0.25 s delay stops the ground contact at takeoff from counting as a landing.
				if (fixedAge > 0.25f && characterMotor.isGrounded && !landed)
				{
					landed = true;
					Land();
					outer.SetNextStateToMain();
					return;
				}
			}
			// If no landing is detected, the state ends after 2.2 s anyway without calling Land.
			if (fixedAge >= duration) outer.SetNextStateToMain();
		}

		protected virtual void Land()
		{
			if (bounced) return; // mini stays chainable
			// A hop that did not bounce still hits on landing, with 85% of the radius and half the
			// coefficient and force.
			Blast(transform.position + Vector3.down * 0.6f, Radius * 0.85f, Coefficient * 0.5f, Type, Force * 0.5f);
			GnarProjectiles.SpawnEffect(GnarProjectiles.LandImpact, transform.position + Vector3.down * 0.8f, Radius * 0.6f);
		}

		public override void OnExit() { StopAnim(); base.OnExit(); }
		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Death; }
	}
}
