/*
 * Deals damageOnHit to the first other player whose collider enters this trigger and then despawns
 * this network object; the input authority check skips the caster.
 */
using ExtensionMethods;
using Fusion;
using UnityEngine;
using User;

namespace Spells.Phantom.PhantomSwordSwing
{
    [RequireComponent(typeof(Collider))]
    public class PhantomSwordSwingPlayerCollider : NetworkBehaviour
    {
        [SerializeField] private float damageOnHit;

        private void OnTriggerEnter(Collider other)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }
            
            // Looked up in parents, so any collider under a player's hierarchy counts.
            Player player = other.gameObject.GetComponentInParent<Player>();

            if (player != null && player.Object.InputAuthority != Object.InputAuthority)
            {
                player.DecreaseHealth(damageOnHit);
                Runner.SafeDespawn(Object);
            }
        }
    }
}
