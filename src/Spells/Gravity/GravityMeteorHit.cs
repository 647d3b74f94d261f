/*
 * Sits on the spawned meteor and turns a contact into damage. A trigger contact records any
 * PhantomShield or Character it touched and starts a 0.25 second delay. When the delay ends, the
 * player's health drops by the meteor's Damage and the owning GravityMeteor schedules its despawn.
 */
using Fusion;
using UnityEngine;
using User;

namespace Spells.Gravity
{
	public partial class GravityMeteorHit : NetworkBehaviour, IBlockable, IDeflectable, ISpellInit
	{
		[Networked] private PlayerRef HitPlayer { get; set; }
		[Networked] private NetworkBool HitShield { get; set; }
		[Networked] private NetworkBool DespawnedScheduled { get; set; }
		[Networked] private TickTimer OnTriggerDelay { get; set; }

		void OnTriggerEnter(Collider other)
		{
			if (Object == null || !Object.IsValid)
				return;
			
			if (GravityMeteor == null)
				return;

			if (DespawnedScheduled) 
				return;
			
			var hitPlayer = other.gameObject.GetComponent<Character>();

			if (other.gameObject.GetComponentInParent<Phantom.PhantomShield>() != null)
				HitShield = true;

			if (hitPlayer != null)
				HitPlayer = hitPlayer.Object.InputAuthority;
			
			// Each new contact restarts the delay; HitShield stays set once it is set.
			OnTriggerDelay = TickTimer.CreateFromSeconds(Runner, 0.25f);
		}

		public void OnBlocked()
		{
			if (GravityMeteor == null)
				return;
			
			GravityMeteor.ScheduleForDespawn();
		}

		public void OnDeflection()
		{
			if (GravityMeteor == null)
				return;
			
			GravityMeteor.OnDeflection();
		}

		public void Init()
		{
		}

		public override void Spawned()
		{
			HitPlayer = PlayerRef.None;
			OnTriggerDelay = TickTimer.None;
		}

		public override void FixedUpdateNetwork()
		{
			if (OnTriggerDelay.Expired(Runner))
			{
				// After a shield contact no damage is dealt here; a block reaches
				// ScheduleForDespawn through OnBlocked instead.
				if (HitShield) 
					return;
				
				if (HitPlayer != PlayerRef.None) 
					Runner.GetPlayerObject(HitPlayer).GetComponent<Player>().DecreaseHealth(GravityMeteor.Damage);

				if (GravityMeteor != null)
					GravityMeteor.ScheduleForDespawn();
				
				// Blocks later contacts, and clearing the timer keeps this branch from repeating.
				DespawnedScheduled = true;
				OnTriggerDelay = TickTimer.None;
			}
		}
    }
}
