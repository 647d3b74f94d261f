/*
 * Acts as a short-lived launcher. Init places it at a fixed height above the ground in front of
 * the caster's head and copies the head's rotation. Spawned triggers the cooldown and casts
 * projectileCount projectiles through the SpellManager, each with a random local offset and angle,
 * then plays the launch sound. FixedUpdateNetwork removes the launcher one second after spawning.
 */
using System.Collections.Generic;
using ExtensionMethods;
using Fusion;
using JetBrains.Annotations;
using User;
using UnityEngine;
using UnityEngine.Audio;
using Utils;

namespace Spells.Dark {
	public class DarkProjectilesSpell : NetworkBehaviour, ISpellInit {
		[SerializeField]
		private NetworkObject darkProjectilePrefab;
		[SerializeField]
		private float spawnHeightAboveGround = 1f;
		[SerializeField]
		private int projectileCount = 7;
		[SerializeField]
		private float spawnOffset = 0.5f;
		[SerializeField]
		private float spawnOffsetZ = 0.1f;
		[SerializeField]
		private float spread = 10f;

		[SerializeField]
		private List<AudioMixerGroup> darkAudioMixerGroups;
		[SerializeField]
		private AudioClip spawnAudioClip;
		[Range(0, 1)]
		[SerializeField]
		private float spawnVolume;
		
		[Networked]
		private TickTimer DespawnTimer { get; set; }

		public void Init() {
			Transform headTransform = Runner.GetPlayerObject(Object.InputAuthority).GetComponent<Player>().Head.transform;
			Vector3 headPosition = headTransform.position;
			
			// spawn (the projectile) over ground
			// this will force the projectile to be in the air, falling down
			Vector3? groundPosition = ExtPhysics.RaycastToGround(headPosition);
			if (groundPosition.HasValue) {
				// This turns the height into an absolute world y: ground at 2 plus the default 1
				// gives 3. If no ground is found, 1 is used as the world y.
				this.spawnHeightAboveGround += groundPosition.Value.y;
			}

			// The 0.5 step follows the full head forward, so looking up or down also shifts the
			// spawn height.
			this.transform.position = new Vector3(headPosition.x, this.spawnHeightAboveGround, headPosition.z) + headTransform.forward * 0.5f;
			this.transform.rotation = headTransform.rotation;
		}

		public override void Spawned() {
			this.DespawnTimer = TickTimer.CreateFromSeconds(Runner, 1); // despawn after 1 second;
			
			this.GetComponent<CooldownTrigger>().Trigger();
			
			SpellManager spellManager = FindObjectOfType<SpellManager>();
			for (int i = 0; i < this.projectileCount; i++) {
				// The offsets are in launcher-local space: x and y within ±spawnOffset, and z
				// within ±spawnOffsetZ (±0.5 and ±0.1 by default).
				Vector3 localSpawnPos = new Vector3(Random.Range(-this.spawnOffset, this.spawnOffset), Random.Range(-this.spawnOffset, this.spawnOffset),
					Random.Range(-this.spawnOffsetZ, this.spawnOffsetZ));
				// Random pitch and yaw within ±spread degrees, with no roll.
				Quaternion localSpawnRot = Quaternion.Euler(Random.Range(-this.spread, this.spread), Random.Range(-this.spread, this.spread), 0);

				Vector3 globalSpawnPos = this.transform.TransformPoint(localSpawnPos);
				// The local tilt is applied after the launcher's rotation, so every projectile
				// deviates from the head's direction.
				Quaternion globalSpawnRot = this.transform.rotation * localSpawnRot;
				
				// Passing the caster's InputAuthority lets each projectile skip hitting its
				// caster.
				spellManager.CastSpell(Object.InputAuthority, darkProjectilePrefab, null, globalSpawnPos, globalSpawnRot);
			}
			this.spawnAudioClip.PlayClipAtPoint(transform.position, spawnVolume, darkAudioMixerGroups);
			
		}
		
		public override void FixedUpdateNetwork() {
			if (!this.DespawnTimer.Expired(Runner)) return;

			Runner.Despawn(Object, false);
		}
	}
}
