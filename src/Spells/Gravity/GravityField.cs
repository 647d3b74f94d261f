/*
 * Keeps a networked list of the networked objects carrying an IDeflectable whose colliders are
 * inside this trigger, and on every network tick calls OnDeflection on each of them. Objects join
 * on trigger enter and leave on trigger exit, and the field despawns itself once lifeTime seconds
 * have passed since Spawned.
 */
using System.Linq;
using ExtensionMethods;
using Fusion;
using UnityEngine;

namespace Spells.Gravity
{
    public class GravityField : NetworkBehaviour, ISpellInit
    {
        private const int MAX_COLLIDER = 50;
        [SerializeField] private float lifeTime;
        [Networked] private TickTimer LifeTimeTimer { get; set; }
        [Networked] [Capacity(MAX_COLLIDER)] private NetworkLinkedList<NetworkObject> HitDeflectables { get; }

        void OnTriggerEnter(Collider other)
        {
            // Networked properties such as HitDeflectables are only touched while this object has
            // a valid network Object.
            if (Object == null || !Object.IsValid)
                return;
            
            IDeflectable deflectable = other.gameObject.GetComponentInParent<IDeflectable>();
            NetworkObject networkObject = other.gameObject.GetComponentInParent<NetworkObject>();

            if (deflectable == null || networkObject == null)
                return;

			HitDeflectables.Add(networkObject);
		}

		void OnTriggerExit(Collider other)
		{
			if (Object == null || !Object.IsValid)
                return;
			
			IDeflectable deflectable = other.gameObject.GetComponentInParent<IDeflectable>();
			NetworkObject networkObject = other.gameObject.GetComponentInParent<NetworkObject>();

			if (deflectable == null || networkObject == null)
                return;

			HitDeflectables.Remove(networkObject);
		}

		public void Init()
		{
			transform.position += Vector3.up * 0.01f;
		}

		public override void Spawned()
		{
			GetComponent<User.CooldownTrigger>().Trigger();

			LifeTimeTimer = TickTimer.CreateFromSeconds(Runner, lifeTime);
		}

		public override void FixedUpdateNetwork()
		{
			// Entries whose object is gone are skipped, and the IDeflectable is looked up again
			// each tick in the object's children, so a meteor gets its upward push once per tick
			// while inside.
			foreach (var deflectable in HitDeflectables.Where(hitDeflectable => hitDeflectable != null)
				.Select(hitDeflectable => hitDeflectable.GetComponentInChildren<IDeflectable>()))
				deflectable.OnDeflection();

			if (LifeTimeTimer.Expired(Runner))
				Runner.SafeDespawn(Object);
		}
    }
}
