/*
 * Gives a sword slice its physical behaviour. It despawns when blocked or when it touches any
 * solid collider that is not a character, and when deflected it tilts the parent PhantomSwordSwing
 * slightly upward.
 */
using System;
using ExtensionMethods;
using Fusion;
using UnityEngine;
using User;

namespace Spells.Phantom.PhantomSwordSwing
{
    [RequireComponent(typeof(Collider))]
    public class PhantomSwordSwingRigidbodyCollider : NetworkBehaviour, IBlockable, IDeflectable
    {
        private Transform _swordSwing; 
        
        private void Awake()
        {
            _swordSwing = GetComponentInParent<PhantomSwordSwing>().transform;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }
            
            if (other.gameObject.GetComponent<Character>() == null && !other.isTrigger)
            {
                Runner.SafeDespawn(Object);
            }
        }

        public void OnBlocked()
        {
            Runner.SafeDespawn(Object);
        }

        public void OnDeflection()
        {
            // Each call raises forward by 0.02 before normalising, which from (0, 0, 1) is about
            // 1.15 degrees upward.
            _swordSwing.forward = (_swordSwing.forward + Vector3.up * 0.02f).normalized;
        }
    }
}
