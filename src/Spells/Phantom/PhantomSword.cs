/*
 * Limits a phantom sword to a fixed number of slashes. Each WeaponSlashActivated from
 * PhantomWeapon spawns a slice under the same input authority and counts down by one, and the
 * sword despawns when the count reaches zero. With the default of 3, the third slash removes it.
 */
using ExtensionMethods;
using Fusion;
using UnityEngine;

namespace Spells.Phantom
{
    [RequireComponent(typeof(PhantomWeapon))]
    public class PhantomSword : NetworkBehaviour
    {
        [SerializeField] private GameObject swordSlicePrefab;
        [SerializeField] private int swordSliceAmount = 3;
        [Networked] private int RemainingSwordSlices { get; set; }
        
        private PhantomWeapon _phantomWeapon;
        
        public override void Spawned()
        {
            _phantomWeapon = GetComponent<PhantomWeapon>();
            RemainingSwordSlices = swordSliceAmount;
            _phantomWeapon.WeaponSlashActivated += (position, rotation) =>
            {
                Runner.Spawn(swordSlicePrefab, position, rotation,  Object.InputAuthority);
                RemainingSwordSlices--;
                Debug.Log("Remaining slices: " + RemainingSwordSlices);
                if (RemainingSwordSlices == 0)
                {
                    Runner.SafeDespawn(Object);
                }
            };
        }
        
    }
}
