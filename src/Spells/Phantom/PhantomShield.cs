/*
 * Acts as a shield against other players' spells. When a child collider touches an IBlockable
 * owned by another player, the shield calls OnBlocked on it and normally despawns at once. A dark
 * projectile instead starts a half-second networked timer; during it the shield keeps blocking
 * without despawning, and FixedUpdateNetwork despawns it when the timer expires.
 */
using ExtensionMethods;
using Spells.Dark;
using UnityEngine;
using Fusion;
using Utils;

namespace Spells.Phantom
{
    public class PhantomShield : NetworkBehaviour, IOnChildTriggerEnter, IBeforeDespawn
    {
        [SerializeField] private ParticleSystem despawnParticleSystem;

        [Networked] private TickTimer DarkParticlesTimer { get; set; }

        public void OnBeforeDespawn()
        {
            GetComponent<Xr.GrabbableObject>().ResetHand();
        }

        public void OnChildTriggerEnter(Collider other)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }
            
            IBlockable blockable = other.gameObject.GetComponentInParent<IBlockable>();
            NetworkObject networkObject = other.gameObject.GetComponentInParent<NetworkObject>();
            // Both are needed: the blockable so it can be blocked, and the network object to tell
            // whose it is.
            if (blockable == null || networkObject == null)
            {
                return;
            }
            
            if (networkObject.InputAuthority != Object.InputAuthority)
            {
                // Only the first dark projectile starts the timer, and later ones that arrive
                // while it runs do not extend it.
                if (!DarkParticlesTimer.IsRunning && other.gameObject.GetComponent<DarkProjectile>() != null)
                {
                    DarkParticlesTimer = TickTimer.CreateFromSeconds(Runner, 0.5f);
                }
                
                blockable.OnBlocked();

                if (!DarkParticlesTimer.IsRunning)
                {
                    Runner.SafeDespawn(Object);
                }
                
            }
        }

        public override void Spawned()
        {
            DarkParticlesTimer = TickTimer.None;
        }

        public override void FixedUpdateNetwork()
        {
            if (DarkParticlesTimer.Expired(Runner))
            {
                Runner.SafeDespawn(Object);
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // The particles appear 0.65 units along the shield's up axis.
            Instantiate(despawnParticleSystem, transform.position + transform.up * 0.65f,
                transform.rotation);
        }
    }
}
