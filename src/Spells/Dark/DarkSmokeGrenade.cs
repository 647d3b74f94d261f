/*
 * Adds smoke behaviour to a GrenadeBase. When the grenade's OnExplosion event fires, the grenade
 * freezes in place, becomes a trigger, swaps its idle particles for smoke, plays the explosion
 * sound, and despawns after maxSmokeTime seconds.
 */
using ExtensionMethods;
using Fusion;
using JetBrains.Annotations;
using UnityEngine;

namespace Spells.Dark {
	[RequireComponent(typeof(GrenadeBase))]
	public class DarkSmokeGrenade : NetworkBehaviour, ISpellShouldTriggerCollision {
		[SerializeField]
		private float maxSmokeTime = 15f;
		[SerializeField]
		private ParticleSystem smokeParticleSystem;
		[SerializeField]
		private ParticleSystem idleParticleSystem;
		[SerializeField]
		private AudioSource explosionAudioSource;

		[Networked]
		private TickTimer SmokeTimer { get; set; }

		public override void Spawned() {
			// A None timer never expires, so the grenade stays alive until it explodes.
			this.SmokeTimer = TickTimer.None;
			
			ParticleSystem.MainModule main = this.smokeParticleSystem.main;
			// The smoke particles live as long as the smoke phase lasts.
			main.startLifetime = this.maxSmokeTime;
			
			this.GetComponent<GrenadeBase>().OnExplosion += OnSmoke;
		}

		private void OnSmoke() {
			// A kinematic body stops moving, and the trigger collider no longer blocks anything.
			this.GetComponent<Rigidbody>().isKinematic = true;
			this.GetComponent<Collider>().isTrigger = true;

			this.idleParticleSystem.Stop();
			this.smokeParticleSystem.Play();
			this.explosionAudioSource.Play();
			
			this.SmokeTimer = TickTimer.CreateFromSeconds(Runner, this.maxSmokeTime);
		}

		public override void FixedUpdateNetwork() {
			if (this.SmokeTimer.Expired(Runner)) {
				Runner.SafeDespawn(Object);
			}
		}
	}
}
