/*
 * Makes a held phantom weapon deal damage and detect swings from the motion its VelocityBuffer
 * records. While the weapon is grabbed and the player has stood still long enough,
 * FixedUpdateNetwork tracks peak speed to raise WeaponSwung and tracks a swing's start pose to
 * raise WeaponSlashActivated, which PhantomSword listens to. A hit on another player's character
 * deals damage once and despawns the weapon. Being blocked also despawns it, and so does any drop
 * in the owner's health, which it watches through HealthChanged from Spawned until Despawned.
 */
using ExtensionMethods;
using Fusion;
using UnityEngine;
using Utils;
using Xr;

namespace Spells.Phantom
{
    [RequireComponent(typeof(VelocityBuffer))]
    // ReSharper disable once Unity.MissingRequireComponent
    [OrderAfter(typeof(GrabbableObject), typeof(VelocityBuffer), typeof(User.Movement.ContinuousMovement))]
    public partial class PhantomWeapon : NetworkBehaviour, IOnChildTriggerEnter, IBlockable, ISpellShouldTriggerCollision,
        IBeforeDespawn
    {
        [SerializeField] private float damageOnHit;
        [SerializeField] private ParticleSystem despawnParticleSystem;
        [SerializeField] private float swingSpeed = 1f;
        [SerializeField] private VFX.NetworkedEffect swingNetworkedEffect;


        private User.Character _character;
        /// <summary>
        /// Peak average speed seen in the current swing; -1 means a swing was just reported and
        /// tracking waits for the speed to fall.
        /// </summary>
        private float _currentMaxSpeed;
        private User.Movement.ContinuousMovement _playerContinuousMovement;
        private Quaternion _startRotation;
        /// <summary>
        /// Last simulation tick on which the player's continuous movement was active.
        /// </summary>
        private int _stoppedMoving;
        private VelocityBuffer _velocityBuffer;

        [Networked] private NetworkBool Hit { get; set; }

        [Networked] private NetworkBool AttackMode { get; set; }

        public void OnBeforeDespawn()
        {
            GetComponent<GrabbableObject>().ResetHand();
        }

        public void OnBlocked()
        {
            Runner.SafeDespawn(Object);
        }

        public void OnChildTriggerEnter(Collider other)
        {
            if (Object == null || !Object.IsValid)
            {
                return;
            }
            
            if (!AttackMode)
            {
                return;
            }

            if (Hit)
            {
                return;
            }

            User.Character character = other.gameObject.GetComponent<User.Character>();

            if (character != null && character.Object.InputAuthority != Object.InputAuthority)
            {
                Hit = true;
                character.GetComponentInParent<User.Player>().DecreaseHealth(damageOnHit);
                Runner.SafeDespawn(Object);
            }
        }

        public event WeaponSwungEventHandler WeaponSwung;

        protected virtual void OnWeaponSwung(Vector3 direction)
        {
            WeaponSwung?.Invoke(direction);
        }

        public event WeaponSlashActivatedEventHandler WeaponSlashActivated;

        protected virtual void OnWeaponSlashActivated(Vector3 position, Quaternion rotation)
        {
            WeaponSlashActivated?.Invoke(position, rotation);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // The owner outlives the weapon, so its health no longer reaches it.
            NetworkObject owner = runner.GetPlayerObject(Object.InputAuthority);
            if (owner != null)
                owner.GetComponent<User.Player>().HealthChanged -= OnHealthChanged;
            Instantiate(despawnParticleSystem, transform.position + transform.up * 0.75f,
                transform.rotation);
        }

        public override void Spawned()
        {
            _velocityBuffer = GetComponent<VelocityBuffer>();

            NetworkObject owner = Runner.GetPlayerObject(Object.InputAuthority);
            _playerContinuousMovement = owner.GetComponentInChildren<User.Movement.ContinuousMovement>();
            _character = owner.GetComponentInChildren<User.Character>();

            // -Vector3.one marks that no slash is in progress.
            _startPosition = -Vector3.one;

            Runner.GetPlayerObject(Object.InputAuthority).GetComponent<User.Player>().HealthChanged += OnHealthChanged;

            GrabbableObject grabbableObject = GetComponent<GrabbableObject>();
            // AttackMode follows the grab state, so a dropped weapon neither damages nor detects
            // swings.
            grabbableObject.Grab += () => { AttackMode = true; };
            grabbableObject.Drop += () => { AttackMode = false; };
            WeaponSwung += (direction) =>
            {
                if (swingNetworkedEffect != null)
                {
                    swingNetworkedEffect.StartEffect();
                }
            };
        }

        public override void FixedUpdateNetwork()
        {
            if (!AttackMode)
            {
                return;
            }

            if (_playerContinuousMovement.IsMoving)
            {
                _stoppedMoving = Runner.Simulation.Tick;
                return;
            }
            
            // give player time to grab sword and prepare
            if (Runner.Simulation.Tick <= _stoppedMoving + 10 + 1)
            {
                return;
            }
            
            Vector3 averageVelocity = _velocityBuffer.GetAverageVelocity();
            float velocityMagnitude = averageVelocity.magnitude;

            // A slash begins when speed first reaches swingSpeed and ends when it falls back below
            // it.
            if (_startPosition == -Vector3.one && velocityMagnitude >= swingSpeed)
            {
                _startPosition = transform.position;
                _startRotation = transform.rotation;
            }

            if (_startPosition != -Vector3.one && velocityMagnitude < swingSpeed)
            {
                // The slash is placed midway between the start and end positions, with a rotation
                // halfway between the two, turned -90 degrees about x.
                Vector3 position = (_startPosition + transform.position) / 2;
                
                Quaternion rotation = Quaternion.Lerp(_startRotation, transform.rotation, 0.5f);
                rotation *= Quaternion.Euler(-90, 0, 0);

                OnWeaponSlashActivated(position, rotation);
                _startPosition = -Vector3.one;
            }

            // With swingSpeed 1, speeds of 1.4 and then 2.0 raise the peak to 2.0; a following 1.5
            // is below the peak but at least 1, so WeaponSwung fires and the peak becomes -1. It
            // then stays -1 until the speed drops under 0.66, which re-arms tracking.
            if (velocityMagnitude >= _currentMaxSpeed)
            {
                if (_currentMaxSpeed != -1 || velocityMagnitude < swingSpeed * 0.66f)
                    // velocity for swing calculated too high first time (player swung down already else-where)
                {
                    _currentMaxSpeed = velocityMagnitude;
                }
            }
            else if (velocityMagnitude >= swingSpeed)
            {
                OnWeaponSwung(averageVelocity);
                _currentMaxSpeed = -1;
            }
        }

        private void OnHealthChanged(float oldHealth, float newHealth)
        {
            // Only a drop in health despawns the weapon; healing leaves it in place.
            if (newHealth < oldHealth)
            {
                Debug.Log("Health Changed Despawn Weapon now");
                if (Object == null)
                {
                    return;
                }
                Runner.SafeDespawn(Object);
            }
        }
    }
}
