/*
 * Drops a meteor from a point above and to the side of a target, moving it by hand each tick at a
 * fixed velocity. Init picks the target and computes StartPosition and Velocity.
 * FixedUpdateNetwork spawns the meteor once the spawn delay runs out, gives it a reference back to
 * this object, and then steps it until it reaches the target or strays 2000 units from the origin.
 * Either ending starts the despawn timer, after which the meteor and this object are both
 * despawned.
 */
using System.Linq;
using ExtensionMethods;
using Fusion;
using UnityEngine;
using User;
using Utils;
using VFX;

namespace Spells.Gravity
{
	[OrderAfter(typeof(GravityField))]
	public partial class GravityMeteor : NetworkBehaviour, ISpellInit, IDeflectable
	{
		[SerializeField] private NetworkObject meteorPrefab;
		[SerializeField] private Transform hit;
		[SerializeField] private float spawnHeight;
		[SerializeField] private float damage;
		[SerializeField] private float timeTillSpawn;
		[SerializeField] private float timeTillImpact;
		[SerializeField] private float timeTillDespawn;
		[SerializeField] private float deflectionAcceleration;

		[Networked] private NetworkedEffect HideMeteor { get; set; }
		[Networked] private NetworkedEffect HitEffect { get; set; }
		[Networked] private NetworkedEffect HitIndicatorEffect { get; set; }
		[Networked] private NetworkedEffect MeteorTrail { get; set; }
		[Networked] private NetworkObject Meteor { get; set; }
		[Networked] private NetworkBool MeteorAlive { get; set; }
		[Networked] private Vector3 Velocity { get; set; }
		[Networked] private Vector3 StartPosition { get; set; }
		[Networked] private TickTimer TimerTillSpawn { get; set; }
		[Networked] private TickTimer TimerTillDespawn { get; set; }
		public float Damage => damage;

		public void OnDeflection()
		{
			// A field calls this every tick, so the meteor keeps climbing while inside it and can
			// pass the 2000 unit limit instead of reaching the target.
			Velocity += Vector3.up * deflectionAcceleration;
		}
		public void Init()
		{
			if (debugTarget != Vector3.zero)
			{
				hit.position = debugTarget + Vector3.up * 0.01f;
			}
			else if (Runner.ActivePlayers.Count() == 1)
			{
				hit.position = Vector3.up * 0.01f;
			}
			else
			{
				// Orders the players by descending health and excludes the caster, so the target
				// is the healthiest other player.
				var otherPlayers = Runner.ActivePlayers.OrderByDescending(playerRef =>
						Runner.GetPlayerObject(playerRef).GetComponent<Player>().Health)
					.Where(playerRef => playerRef != Object.InputAuthority);

				var target =
					otherPlayers.FirstOrDefault();
				var groundPosition = ExtPhysics.RaycastToGround(Runner.GetPlayerObject(target).GetComponent<Player>().Head.position);

				// If no ground is found below the target's head, hit keeps its previous position.
				if (groundPosition != null)
					hit.position = groundPosition.Value + Vector3.up * 0.01f;
			}

			Vector3 centerPoint = hit.position;

			// Dividing by tan 45, which is 1, makes the horizontal offset equal to the drop, so
			// the meteor falls at 45 degrees; for spawnHeight 50 and a target at y 0.01, the
			// offset is 49.99.
			var maxRange = (spawnHeight - centerPoint.y) / Mathf.Tan(45 * Mathf.Deg2Rad);
			// Yaw of the direction from the world origin to the target, turned 180 degrees, so the
			// start point is offset from the target along that line.
			var rotation = Quaternion.LookRotation(centerPoint).eulerAngles.y + 180;

			var limitedRangeVector = new Vector3(centerPoint.x, spawnHeight, centerPoint.z + maxRange);
			StartPosition = Vector3Utils.RotatePointAroundPivot(limitedRangeVector,
				new Vector3(centerPoint.x, limitedRangeVector.y, centerPoint.z), Quaternion.Euler(0, rotation, 0));
			// The path is covered in timeTillImpact seconds: the 49.99 by 49.99 path is about 70.7
			// units long, so 2 seconds gives a speed of about 35.4 per second.
			Velocity = (centerPoint - StartPosition) / timeTillImpact;
		}

		public override void Spawned()
		{
			GetComponent<CooldownTrigger>().Trigger();
			HitEffect = hit.GetComponent<NetworkedEffect>("hitEffect");
			HitIndicatorEffect = hit.GetComponent<NetworkedEffect>("hitIndicatorEffect");
			
			TimerTillSpawn = TickTimer.CreateFromSeconds(Runner, timeTillSpawn);
			TimerTillDespawn = TickTimer.None;
		}

		public override void FixedUpdateNetwork()
		{
			if (TimerTillDespawn.Expired(Runner))
			{
				Runner.Despawn(Meteor);
				Runner.Despawn(Object);
				return;
			}
			
			if (TimerTillSpawn.Expired(Runner))
			{
				Meteor = Runner.Spawn(meteorPrefab, StartPosition,
					Quaternion.LookRotation(hit.position - StartPosition));
				
				if (Meteor != null)
				{
					Meteor.GetComponent<GravityMeteorHit>().GravityMeteor = this;
					MeteorTrail = Meteor.GetComponent<NetworkedEffect>("meteorTrail");
					HideMeteor = Meteor.GetComponent<NetworkedEffect>("hideMeteor");
					MeteorTrail.StartEffect();
				}

				MeteorAlive = true;
				TimerTillSpawn = TickTimer.None;
			}

			if (!MeteorAlive || Meteor == null)
				return;

			var meteorTransform = Meteor.transform;
			
			// Within one tick's step of the target (about 0.59 units at 35.4 per second and 60
			// ticks a second), the meteor stops and despawn is scheduled instead of stepping past
			// the target.
			if (Vector3.Distance(meteorTransform.position, hit.position) <= Velocity.magnitude * Runner.DeltaTime)
            	ScheduleForDespawn();
            else
                meteorTransform.position += Velocity * Runner.DeltaTime;
            
            meteorTransform.rotation = Quaternion.LookRotation(Velocity);

            // Leaving the 2000 unit radius around the origin ends the flight like a hit, but
            // without the hit effect.
            if (Vector3.Distance(meteorTransform.position, Vector3.zero) >= 2000)
            {
	            MeteorAlive = false;
	            MeteorTrail.StopEffect();
	            HideMeteor.StartEffect();
	            HitIndicatorEffect.StopEffect();
	            TimerTillDespawn = TickTimer.CreateFromSeconds(Runner, timeTillDespawn);
            }
		}

		public void ScheduleForDespawn()
		{
			// Scheduled once: a later hit or block neither restarts the effects nor the timer.
			if (TimerTillDespawn.IsRunning)
				return;
			MeteorAlive = false;
			MeteorTrail.StopEffect();
			HideMeteor.StartEffect();
            HitIndicatorEffect.StopEffect();
            HitEffect.StartEffect();
            TimerTillDespawn = TickTimer.CreateFromSeconds(Runner, timeTillDespawn);
		}
	}
}
