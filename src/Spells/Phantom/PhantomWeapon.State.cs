/*
 * Declares PhantomWeapon's swing and slash handler signatures, plus a plain start position field
 * that is not networked.
 */
using UnityEngine;

namespace Spells.Phantom
{
    public partial class PhantomWeapon
    {
        public delegate void WeaponSwungEventHandler(Vector3 direction);

        public delegate void WeaponSlashActivatedEventHandler(Vector3 position, Quaternion rotation);

        private Vector3 _startPosition;
    }
}
