/*
 * Replaces the death animation with the model driver's "death" action and plays the death voice.
 * The base animation is not called.
 */
using EntityStates;
using RoR2;
using RoR2.Networking;
using GnarSurvivor.Audio;
using GnarSurvivor.Model;
using UnityEngine;
using UnityEngine.Networking;

namespace GnarSurvivor.States
{
	// Both forms play the death clip and hold it; no ragdoll.
	public class GnarDeath : GenericCharacterDeath
	{
		public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
		{
			GnarAudio.Play(gameObject, "Play_vo_Gnar_Death3D", true);
			GnarModelController mc = GnarModelController.Of(GetModelTransform());
			if (mc && mc.driver) mc.driver.PlayAction("death", -1f, 0.08f, 0f, null, true, false, 9999f);
		}
	}
}
