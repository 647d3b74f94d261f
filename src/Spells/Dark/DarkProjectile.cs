/*
 * Flies a projectile along its own forward axis at a fixed speed, plus any deflection drift. It
 * damages the first Character it hits that the caster does not control. It despawns on any solid
 * contact, when blocked, or once it is 100 units from the world origin. The hit particles and
 * sound play in Despawned.
 */
using System.Collections.Generic;
using ExtensionMethods;
using Fusion;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Audio;
using User;
using Utils;
using Random = UnityEngine.Random;

namespace Spells.Dark {
	public partial class DarkProjectile : NetworkBehaviour, ISpellInit, IBlockable, IDeflectable, ISpellShouldTriggerCollision {
		[SerializeField]
		private ParticleSystem hitParticleSystem;

		[SerializeField]
		private float damage = 5f;
		[SerializeField]
		private float speed = 15f;
		
		[SerializeField]
		private List<AudioMixerGroup> darkAudioMixerGroups;
		[SerializeField]
		private AudioClip hitAudioClip;
		[SerializeField]
		[Range(0,1)]
		private float hitVolume;

		public void OnTriggerEnter(Collider other) {
			if (Object == null || !Object.IsValid) return;
			
			// ignore our own controller trigger colliders
			if (other.isTrigger) return;
			
			// player hit
			Character character = other.gameObject.GetComponent<Character>();
			// Characters sharing the caster's InputAuthority are skipped, so the projectile passes
			// through its caster.
			if (character != null && character.Object.InputAuthority == Object.InputAuthority) return;
			
			//Everyone except self, hit:
			if (character != null) {
				character.GetComponentInParent<Player>().DecreaseHealth(this.damage);
			} 
			// Any non-trigger collider ends the projectile, whether or not it belonged to a
			// player.
			this.Runner.SafeDespawn(Object);
		}

		public void OnBlocked() {
			this.Runner.SafeDespawn(Object);
		}

		public void OnDeflection() {
			// Each deflection adds 5 * DeltaTime upward to DeflectionVelocity, and that drift is
			// applied on every later tick. At a DeltaTime of 1/60, one deflection adds about 0.083
			// units/s.
			this.DeflectionVelocity += Vector3.up * (5f * Runner.DeltaTime);
		}

		public void Init() {
		}

		public override void Despawned(NetworkRunner runner, bool hasState) {
			// Because the effects are played here, they appear on every despawn path, including
			// the distance cutoff.
			Instantiate(this.hitParticleSystem, transform.position, transform.rotation);
			this.hitAudioClip.PlayClipAtPoint(transform.position, this.hitVolume, darkAudioMixerGroups);
		}

		public override void FixedUpdateNetwork() {
			Transform thisTransform = this.transform;
			
			// despawn if player never hit something (e.g. dropped on the floor)
			if (Vector3.Distance(thisTransform.position, Vector3.zero) >= 100.0f) {
				// The distance is measured from the world origin, not from where the projectile
				// was spawned.
				this.Runner.Despawn(this.Object);
				return;
			}
			
			// Velocity is rebuilt from forward each tick, so the rotation below keeps facing
			// forward and is not turned by the deflection drift.
			Velocity = thisTransform.forward * this.speed;
			thisTransform.position += Velocity * Runner.DeltaTime;
			thisTransform.position += DeflectionVelocity * Runner.DeltaTime;
			
			thisTransform.rotation = Quaternion.LookRotation(Velocity);
		}
	}
}
