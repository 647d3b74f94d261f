using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;
using ExtensionMethods;
using JetBrains.Annotations;
using Network;
using RuneSystem.Drawing;
using UnityEngine;
using UnityEngine.Audio;
using Utils;
using User;
using VFX;

namespace Spells.Gravity {
	public partial class GravityProjectile : NetworkBehaviour, ISpellInit, IBlockable, IDeflectable, ISpellShouldTriggerCollision {
		[SerializeField]
		private float damage = 10f;
		[SerializeField]
		private float spawnHeightAboveGround = 1f;
		[SerializeField]
		private float acceleration = 3f;
		[SerializeField]
		private float maxSpeed = 5f;

		[SerializeField]
		private List<AudioMixerGroup> hitAudioMixerGroups;
		[SerializeField]
		private AudioClip hitAudioClip;
		[SerializeField]
		[Range(0,1)]
		private float hitAudioVolume;

		[Networked]
		private Handedness Handedness { get; set; }
		[Networked]
		private TickTimer DespawnTimer { get; set; }
		[Networked]
		private NetworkBool Hit { get; set; }

		public void OnTriggerEnter(Collider other) {
			// ignore our own controller trigger colliders
			if (other.isTrigger) return;
			
			// player hit
			Character character = other.gameObject.GetComponent<Character>();
			if (character != null && !Hit) {
				// Damage goes to the Player found above the Character, once: contacts after the hit
				// do no more. A trigger on a non-player solid object still ends the projectile below.
				character.GetComponentInParent<Player>().DecreaseHealth(this.damage);
			}
			
			// Any non-trigger contact ends the projectile, whether or not a player was hit.
			this.DestroyProjectile();
		}

		public void OnBlocked() {
			this.DestroyProjectile();
		}

		public void OnDeflection() {
			// Pushes upward by 1.1 times one tick's acceleration, so one deflection tick outweighs
			// that tick's steering input.
			this.Velocity += Vector3.up * (acceleration * 1.1f);
		}

		public void Init() {
			Transform headTransform = Runner.GetPlayerObject(Object.InputAuthority).GetComponent<Player>().Head.transform;
			Vector3 headPosition = headTransform.position;
			
			// spawn (the projectile) over ground
			// this will force the projectile to be in the air, falling down
			Vector3? groundPosition = ExtPhysics.RaycastToGround(headPosition);
			if (groundPosition.HasValue) {
				// Height becomes relative to the ground under the head, e.g. ground at y 2 with 1
				// above gives y 3. This mutates the serialized field, so a second Init on the same
				// instance would stack the offset.
				this.spawnHeightAboveGround += groundPosition.Value.y;
			}

			this.transform.position = new Vector3(headPosition.x, this.spawnHeightAboveGround, headPosition.z) + headTransform.forward * 0.5f;
		}

		public override void Spawned() {
			this.GetComponent<CooldownTrigger>().Trigger();

			NetworkObject playerObject = Runner.GetPlayerObject(Object.InputAuthority);
			RuneManager runeManager = playerObject.GetComponentInChildren<RuneManager>();
			
			Transform controller = playerObject.GetComponentsInChildren<Hand>()
				.FirstOrDefault(hand => hand.Handedness == runeManager.LastUsedHandedness)
				?.transform;
			// Stored as networked state so every tick steers with the hand that drew the rune, not
			// whichever hand is used later.
			this.Handedness = runeManager.LastUsedHandedness;
			if (controller == null) {
				throw new Exception("Couldn't find controller on PlayerObject");
			}
			this.transform.rotation = controller.rotation;
		}

		public override void FixedUpdateNetwork() {
			if (this.DespawnTimer.Expired(Runner)) {
				Runner.SafeDespawn(Object);
				return;
			}
			
			// After a hit the orb freezes in place until the despawn timer expires, so the hit
			// effect stays where it struck.
			if(Hit) return;

			// despawn if player never hit something (e.g. dropped on the floor)
			if (Vector3.Distance(transform.position, Vector3.zero) >= 100.0f) {
				this.Runner.Despawn(this.Object);
				return;
			}
			
			// Movement only advances on peers that have input for this object; the orb stays put
			// elsewhere.
			if (!GetInput(out NetworkInputData data)) return;

			var controller = NetworkControllerWrapper.GetController(data, this.Handedness);

			Vector3 direction = controller.Rotation * Vector3.forward;
			
			this.Velocity += direction * this.acceleration;
			// Clamping after adding keeps speed at most maxSpeed even though acceleration is added
			// every tick.
			this.Velocity = Vector3.ClampMagnitude(Velocity, this.maxSpeed);
			
			this.transform.position += Velocity * Runner.DeltaTime;

			this.transform.rotation = Quaternion.LookRotation(Velocity);
		}

		public override void Despawned(NetworkRunner runner, bool hasState) {
			// play explosion at original hit location
			// otherwise it's played where projectile is despawned
			Vector3 pos = transform.position;
			Debug.Log($"Played Despawn sound at: {pos}");
			SoundUtils.PlayClipAtPoint(this.hitAudioClip, pos, this.hitAudioVolume, hitAudioMixerGroups);
		}
		
		private void DestroyProjectile() {
			if (Object == null || !Object.IsValid) return;
			
			if(Hit) return;
			
			// Hit guards this so blocks and repeated contacts during the 5-tick wait start the
			// effect only once.
			this.GetComponent<NetworkedEffect>("hitEffect").StartEffect();
			
			// For 5 ticks if hit. Timer in ticks instead of seconds to prevent edge case
			this.DespawnTimer = TickTimer.CreateFromTicks(Runner, 5);
			
			this.Hit = true;
		}
	}
}
