/*
 * Builds the two custom projectile prefabs and caches four vanilla effect prefabs, all in one
 * Create call that has to run before any skill reads the static fields. The boomerang is an FMJ
 * clone: its movement component is removed and its hitbox is reshaped, and GnarBoomerangProjectile
 * then moves it on the server, first out and then back to the owner. The boulder is a grenade
 * clone that keeps its own ballistic motion and impact explosion. MakeGhost builds the visual-only
 * ghosts for both, and SpawnEffect lets the skill states spawn effects.
 */
using GnarSurvivor.Audio;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace GnarSurvivor.Projectiles
{
	// Both built over vanilla prefabs:
	//   Boomerang — the FMJ projectile stripped to its hitbox
	//   Boulder   — CommandoGrenadeProjectile with its child effects stripped
	internal static class GnarProjectiles
	{
		public static GameObject Boomerang;
		public static GameObject Boulder;

		public static GameObject SlashImpact;
		public static GameObject ExplosionBig;
		public static GameObject ExplosionQuick;
		public static GameObject LandImpact;

		/// <summary>
		/// Loads the effects first because the boomerang overlap attack and the boulder explosion
		/// both assign them while being configured below; each projectile is registered with
		/// ContentAddition only after every component on it is set.
		/// </summary>
		public static void Create()
		{
			SlashImpact = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniImpactVFXSlash");
			ExplosionBig = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/ExplosionVFX");
			ExplosionQuick = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniExplosionVFXQuick");
			LandImpact = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/CharacterLandImpact");

			// --- boomerang: FMJ clone stripped to its hitbox, plus the owner-tracking return.
			GameObject boom = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/FMJ"), "GnarBoomerangProjectile");
			// Walks the children backwards because DestroyImmediate removes a child at once and
			// shifts the indices of the ones after it.
			for (int i = boom.transform.childCount - 1; i >= 0; i--)
			{
				Transform c = boom.transform.GetChild(i);
				if (c.name != "Hitbox") Object.DestroyImmediate(c.gameObject);
			}
			// Mesh filters on the root are removed as well, so the ghost set below is the only
			// visible model.
			foreach (MeshFilter mf in boom.GetComponents<MeshFilter>()) Object.DestroyImmediate(mf);
			ProjectileSimple ps = boom.GetComponent<ProjectileSimple>();
			// ProjectileSimple is removed so that nothing else writes the velocity;
			// GnarBoomerangProjectile sets it every physics step.
			if (ps) Object.DestroyImmediate(ps);
			Transform hb = boom.transform.Find("Hitbox");
			if (hb) hb.localScale = new Vector3(1.5f, 0.6f, 1.5f); // hittable 50% wider (x/z) and 40% thinner so level ground can't eat it
			SphereCollider hbc = boom.GetComponent<SphereCollider>();
			if (hbc) { hbc.isTrigger = true; hbc.radius = 0.5f; } // narrower trigger
			Rigidbody brb = boom.GetComponent<Rigidbody>();
			brb.useGravity = false;
			brb.isKinematic = false; // dynamic body so the trigger reports real contact
			brb.drag = 0f;
			brb.mass = 1f;
			ProjectileOverlapAttack oa = boom.GetComponent<ProjectileOverlapAttack>();
			oa.damageCoefficient = 1f;
			// The overlap attack is reset by GnarBoomerangProjectile when it turns around, so
			// enemies struck on the way out can be struck again on the way back.
			oa.resetInterval = -1f;
			oa.fireFrequency = 30f; // more hits per second while it sweeps
			oa.impactEffect = SlashImpact;
			oa.overlapProcCoefficient = 0.8f;
			oa.forceVector = Vector3.zero;
			oa.pushAwayForce = 100f;
			boom.GetComponent<ProjectileDamage>().damageType = new DamageTypeCombo(DamageType.SlowOnHit, DamageTypeExtended.Generic, DamageSource.Primary);
			ProjectileController boomCtrl = boom.GetComponent<ProjectileController>();
			boomCtrl.allowPrediction = false;
			// An empty address keeps the vanilla ghost from loading; the ghostPrefab set directly
			// below supplies the visual.
			boomCtrl.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceT<GameObject>(""); // no bullet tracer
			boomCtrl.ghostPrefab = MakeGhost("GnarBoomerangGhost", "boomerang", false, 0.0045f, new Vector3(0f, 0f, 90f), Vector3.right * 900f); // spinning mesh ghost
			boom.AddComponent<GnarBoomerangProjectile>();
			ContentAddition.AddProjectile(boom);
			Boomerang = boom;

			// --- boulder: CommandoGrenade clone with all of its child effects stripped.
			GameObject boulder = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile"), "GnarBoulderProjectile");
			// Every child is removed here, with no name filter, unlike the boomerang loop above.
			for (int i = boulder.transform.childCount - 1; i >= 0; i--) Object.DestroyImmediate(boulder.transform.GetChild(i).gameObject);
			ApplyTorqueOnStart spin = boulder.GetComponent<ApplyTorqueOnStart>();
			if (spin) Object.DestroyImmediate(spin); // no built-in torque
			ProjectileSimple boulderSimple = boulder.GetComponent<ProjectileSimple>();
			boulderSimple.lifetime = 5f;
			boulderSimple.desiredForwardSpeed = 58f;
			ProjectileImpactExplosion expl = boulder.GetComponent<ProjectileImpactExplosion>();
			expl.blastRadius = 8f;
			expl.blastDamageCoefficient = 1f;
			expl.blastProcCoefficient = 1f;
			// With no falloff, a target anywhere inside the 8-unit radius takes the full blast
			// coefficient.
			expl.falloffModel = BlastAttack.FalloffModel.None;
			expl.impactEffect = ExplosionBig;
			expl.lifetime = 5f;
			expl.destroyOnEnemy = true;
			expl.destroyOnWorld = true;
			expl.bonusBlastForce = new Vector3(0f, 600f, 0f);
			boulder.GetComponent<ProjectileDamage>().damageType = new DamageTypeCombo(DamageType.SlowOnHit, DamageTypeExtended.Generic, DamageSource.Primary);
			ProjectileController boulderCtrl = boulder.GetComponent<ProjectileController>();
			boulderCtrl.allowPrediction = false;
			boulderCtrl.ghostPrefabAddress = new UnityEngine.AddressableAssets.AssetReferenceT<GameObject>("");
			// The ghost scale follows the MegaUnitScale config value, so a value of 1 gives a
			// scale of 1.6.
			boulderCtrl.ghostPrefab = MakeGhost("GnarBoulderGhost", "rock", true, GnarPlugin.MegaUnitScale.Value * 1.6f, Vector3.zero, new Vector3(260f, 0f, 120f));
			boulder.GetComponent<Rigidbody>().useGravity = true;
			ContentAddition.AddProjectile(boulder);
			Boulder = boulder;
		}

		/// <summary>
		/// Builds a throwaway GameObject that carries the ghost controller and a configured
		/// GnarProjectileGhost, clones it into a prefab, and destroys the temporary object. The
		/// spin and mesh rotation values are stored on the component for it to apply.
		/// </summary>
		static GameObject MakeGhost(string name, string match, bool mega, float scale, Vector3 meshEuler, Vector3 spin)
		{
			GameObject g = new GameObject(name);
			g.AddComponent<ProjectileGhostController>();
			GnarProjectileGhost ghost = g.AddComponent<GnarProjectileGhost>();
			ghost.match = match;
			ghost.mega = mega;
			ghost.scale = scale;
			ghost.meshEuler = meshEuler;
			ghost.spin = spin;
			// The final false tells PrefabAPI not to register the clone for networking, because
			// ghosts are local visuals only.
			GameObject registered = PrefabAPI.InstantiateClone(g, name, false);
			Object.Destroy(g);
			GnarPlugin.Log.LogDebug("[ghost] built " + name + ": GnarProjectileGhost on prefab = " + (registered.GetComponent<GnarProjectileGhost>() != null));
			return registered;
		}

		// Spawns an effect, networked when running on the server.
		public static void SpawnEffect(GameObject effect, Vector3 pos, float scale = 1f, Quaternion? rot = null)
		{
			// A missing effect prefab is skipped silently. The server passes true as the transmit
			// flag so clients also see the effect; anywhere else it spawns locally only.
			if (!effect) return;
			EffectManager.SpawnEffect(effect, new EffectData { origin = pos, scale = scale, rotation = rot ?? Quaternion.identity }, NetworkServer.active);
		}
	}

	// Boomerang: flies straight out while slowing down, then turns back and homes on its owner.
	public sealed class GnarBoomerangProjectile : MonoBehaviour
	{
		/// <summary>
		/// The outbound leg lasts outTime seconds from a start of outSpeed. The return leg speeds
		/// up toward returnSpeed, and the boomerang is caught inside catchDist or destroyed once
		/// age passes maxLife.
		/// </summary>
		public float outSpeed = 50f;
		public float outTime = 0.8f;
		public float returnSpeed = 52f;
		public float catchDist = 1.5f;
		public float maxLife = 5f;

		Rigidbody rb;
		ProjectileController pc;
		ProjectileDamage dmg;
		ProjectileOverlapAttack oa;
		Vector3 dir;
		float age;
		bool returning;

		/// <summary>
		/// Direction is fixed once from the spawn rotation. Only the server drives the rigidbody,
		/// and clients follow it through the projectile networking.
		/// </summary>
		void Start()
		{
			rb = GetComponent<Rigidbody>();
			pc = GetComponent<ProjectileController>();
			dmg = GetComponent<ProjectileDamage>();
			oa = GetComponent<ProjectileOverlapAttack>();
			dir = transform.forward;
			if (NetworkServer.active) rb.velocity = dir * outSpeed;
		}

		void FixedUpdate()
		{
			if (!NetworkServer.active || rb == null) return;
			age += Time.fixedDeltaTime;

			if (!returning)
			{
				// Speed falls off quadratically. At age 0.4, t=0.5 gives 50×(1−0.225)=38.75, and
				// at age 0.8 it reaches 5.
				float t = Mathf.Clamp01(age / outTime);
				rb.velocity = dir * (outSpeed * (1f - 0.9f * t * t)); // drags to a near stop right before the U-turn
				// The raycast looks ahead 1.5 times the distance one full-speed step covers, so
				// hitting a wall triggers the turn early.
				if (age >= outTime || Physics.Raycast(transform.position, dir, outSpeed * Time.fixedDeltaTime * 1.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
				{
					returning = true;
					// Age is set back to outTime so the return ramp and the maxLife check both
					// count from the turn, even after an early wall hit.
					age = outTime;
					// Return damage is roughly 61.5% of the outbound damage, so 100 becomes about
					// 61.5.
					dmg.damage *= 0.61538464f; // back leg hits lighter
					oa.ResetOverlapAttack();
					GnarAudio.Play(gameObject, "Play_sfx_Gnar_GnarQMissileReturn_OnMissileLaunch", false, 0f, 0.8f);
				}
				return;
			}

			GameObject owner = pc.owner;
			// If the owner is gone or the boomerang has flown longer than maxLife, it is destroyed
			// without a catch.
			if (owner == null || age > maxLife) { Destroy(gameObject); return; }
			Vector3 to = owner.transform.position + Vector3.up * 0.2f - transform.position;
			// Return speed starts at 8 and gains 60 per second. It caps at 52 after about 0.73 s,
			// when 8+0.733×60≈52.
			float spd = Mathf.Min(returnSpeed, 8f + (age - outTime) * 60f);
			rb.velocity = to.normalized * spd;
			// The catch uses the distance measured before this step's move, to a point 0.2 above
			// the owner's origin.
			if (to.magnitude < catchDist) Catch(owner);
		}

		void Catch(GameObject owner)
		{
			CharacterBody body = owner.GetComponent<CharacterBody>();
			if (body)
			{
				// Catching grants CatchBuff for 0.3 s and 4 rage when the owner has a
				// GnarRageController; the effect and destruction happen even if the owner has no
				// body.
				body.AddTimedBuff(GnarContent.CatchBuff, 0.3f);
				GnarRageController rage = body.GetComponent<GnarRageController>();
				if (rage) rage.Gain(4f);
			}
			GnarProjectiles.SpawnEffect(GnarProjectiles.LandImpact, transform.position, 0.6f);
			Destroy(gameObject);
		}
	}
}
