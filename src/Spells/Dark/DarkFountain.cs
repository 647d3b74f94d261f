/*
 * Places a damage zone just above the ground, normally under the healthiest player other than the
 * caster, and records which players' Character colliders are inside its trigger. Spawned starts a
 * countdown of timeTillSpawn seconds. When it expires, FixedUpdateNetwork damages every recorded
 * player once and starts a second countdown of timeTillDespawn seconds, after which the object
 * despawns. PlayersInCollider is networked and holds up to 10 entries.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using ExtensionMethods;
using JetBrains.Annotations;
using UnityEngine;
using User;
using Utils;

namespace Spells.Dark {
	public partial class DarkFountain : NetworkBehaviour, ISpellInit {
		[SerializeField]
		private float damage = 20f;
		// How long it takes until it deals durn damage
		[SerializeField]
		private float timeTillSpawn = 3f;
		// How long to stay after damage
		[SerializeField]
		private float timeTillDespawn = 1f;
		
		[Networked]
		private TickTimer TimerTillSpawn { get; set; }
		[Networked]
		private TickTimer TimerTillDespawn { get; set; }
		[Networked, Capacity(10)]
		private NetworkLinkedList<User.Player> PlayersInCollider { get; }

		public void OnTriggerEnter(Collider other) {
			if (Object == null || !Object.IsValid) return;
			
			// player hit
			Character character = other.gameObject.GetComponent<Character>();
			if (character != null) {
				// The entry is the Player found above the Character, so one Player is added for
				// each Character collider that enters.
				this.PlayersInCollider.Add(character.GetComponentInParent<Player>());
			}
		}

		public void OnTriggerExit(Collider other) {
			if (Object == null || !Object.IsValid) return;
			
			// player exit
			Character character = other.gameObject.GetComponent<Character>();
			if (character != null) {
				this.PlayersInCollider.Remove(character.GetComponentInParent<Player>());
			}
		}

		public void Init() {
			Transform thisTransform = this.transform;
			
			// different implementation for debugging spawning point
			if (debugTarget != Vector3.zero) {
				// A non-zero debugTarget overrides the target lookup. Like the other placement
				// branches, it lifts the position 0.01 units.
				thisTransform.position = debugTarget + Vector3.up * 0.01f; 
				return;
			}
			
			// if playing alone set it below (already spawns it below self)
			if (Runner.ActivePlayers.Count() == 1) {
				thisTransform.position = Vector3.up * 0.01f; 
				return;
			}
			
			// spawn (the fountain) under the player with the most hp
			PlayerRef playerTargeted = Runner.ActivePlayers
								// Highest to lowest health
								.OrderByDescending(playerRef => Runner.GetPlayerObject(playerRef).GetComponent<Player>().Health)
								// Users other than self
								.FirstOrDefault(playerRef => playerRef != Object.InputAuthority);
			
			// playerTargeted is the highest-health player who is not the caster. For example,
			// caster 100, B 80 and C 90 sort as caster, C, B, so C is picked. The ray starts at
			// that player's head, and if it finds no ground the position is left unchanged.
			Vector3? groundPosition = ExtPhysics.RaycastToGround(Runner.GetPlayerObject(playerTargeted).GetComponent<Player>().Head.position);
			if (groundPosition.HasValue) {
				thisTransform.position = groundPosition.Value + Vector3.up * 0.01f;
			}
		}

		public override void Spawned() {
			this.GetComponent<CooldownTrigger>().Trigger();

			this.TimerTillSpawn = TickTimer.CreateFromSeconds(Runner, timeTillSpawn);
			// A None timer never reports expired, so nothing despawns until damage has been dealt.
			this.TimerTillDespawn = TickTimer.None;
		}

		public override void FixedUpdateNetwork() {
			if (this.TimerTillSpawn.Expired(Runner)) {
				foreach (Player player in PlayersInCollider) {
					player.DecreaseHealth(this.damage);
				}
				this.TimerTillDespawn = TickTimer.CreateFromSeconds(Runner, timeTillDespawn);
				// Clearing the spawn timer means the damage loop runs in only one tick.
				this.TimerTillSpawn = TickTimer.None;
			}

			if (this.TimerTillDespawn.Expired(Runner)) {
				Runner.SafeDespawn(Object);
			}
		}

	}
}
