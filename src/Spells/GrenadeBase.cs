using ExtensionMethods;
using Fusion;
using UnityEngine;
using User;
using VFX;
using Xr;
using Utils;

namespace Spells
{
    [RequireComponent(typeof(GrabbableObject), typeof(TimedDespawn))]
    [RequireComponent(typeof(NetworkedEffect), typeof(CooldownTrigger), typeof(VelocityBuffer))]
    [RequireComponent(typeof(Rigidbody))]
    public sealed class GrenadeBase : NetworkBehaviour, ISpellInit, IDeflectable, IBeforeDespawn
    {
        public delegate void OnExplosionEventHandler();
        public event OnExplosionEventHandler OnExplosion;
        [SerializeField] private float heightAboveGround = 1.0f;
        [SerializeField] private float timeToExplosionInSeconds = 3;
        [SerializeField] private float throwSpeedMultiplier = 2.5f;
        [SerializeField] private ParticleSystem spawnParticleSystem;
        /// <summary>
        /// Compared against the squared impulse, so 0.1 means an impulse magnitude of about 0.32.
        /// </summary>
        [SerializeField] private float impulseThreshold = 0.1f;
        [SerializeField] private float deflectionAcceleration = 0.1f;
        private NetworkedEffect _collisionEffect;
        private bool _doesHaveCollisionEffect;
        private Rigidbody _rigidbody;

        /// <summary>
        /// Only started on the first drop, so regrabbing and dropping again never resets the fuse.
        /// </summary>
        [Networked] private TickTimer TimeToExplosion { get; set; }

        private void OnCollisionEnter(Collision collision)
        {
            // Without this failsafe, Unity tries to call OnCollisionEnter() on null objects after OnDestroy() was called, leading to a lot of error messages
            if(!Object || !Object.IsValid)
                return;
            if (!_doesHaveCollisionEffect)
                return;
            // Don't trigger the effect just by the impact of the rune effect
            if (TimeToExplosion.IsRunning)
                if (collision.impulse.sqrMagnitude > impulseThreshold)
                    _collisionEffect.StartEffect();
        }
        
        public void OnBeforeDespawn()
        {
            GetComponent<GrabbableObject>().ResetHand();
        }

        public void OnDeflection()
        {
            _rigidbody.AddForce(Vector3.up * deflectionAcceleration, ForceMode.Impulse);
        }

        public void Init()
        {
            // Head of where shoot was performed
            var head = Runner.GetPlayerObject(Object.InputAuthority).GetComponent<Player>().Head.transform;

            // Grenade will start right after the head of where shoot was performed
            var headPosition = head.position;
            // Try to raycast down to the ground to fly upwards more to prevent collision with ground if shot is down

            var ground = headPosition.RaycastToGround();
            // Adds the ground height to the serialized offset; Init must run only once per spawn
            // or the offset would stack.
            if (ground != null) heightAboveGround += ground.Value.y;

            var t = transform;
            // Half a metre in front of the head, at a fixed height above the ground below the
            // head, so aiming down does not push it into the floor.
            t.position = new Vector3(headPosition.x, heightAboveGround, headPosition.z) + head.forward * 0.5f;

            t.rotation = head.rotation;
        }

        public override void Spawned()
        {
            // Start cooldown now as placing the grenade is almost guaranteed to have succeeded
            GetComponent<CooldownTrigger>().Trigger();
            
            _collisionEffect = this.GetComponent<NetworkedEffect>("grenadeCollision");
            _doesHaveCollisionEffect = _collisionEffect != null;
            _rigidbody = GetComponent<Rigidbody>();

            // As soon as the player grabs the grenade, don't despawn it
            var grabbable = GetComponent<GrabbableObject>();
            // Holding the grenade stops the timed despawn permanently; dropping does not turn it
            // back on.
            grabbable.Grab += ()
                => GetComponent<TimedDespawn>().ShouldDespawn = false;

            // Start fall with gravity as soon as the player did not grab it anymore
            grabbable.Drop += OnGrenadeDropped;
            spawnParticleSystem.Play();
        }

        private void OnGrenadeDropped()
        {
            _rigidbody.isKinematic = false;
            GetComponent<Collider>().isTrigger = false;

            // Throw the grenade with the property of the throw
           _rigidbody.velocity = GetComponent<VelocityBuffer>().GetAverageVelocity() * throwSpeedMultiplier;

            if (!TimeToExplosion.IsRunning)
                TimeToExplosion = TickTimer.CreateFromSeconds(Runner, timeToExplosionInSeconds);
        }

        public override void FixedUpdateNetwork()
        {
            if (!TimeToExplosion.Expired(Runner)) return;
            
            // Stop timer to not trigger the explosion effect twice
            TimeToExplosion = TickTimer.None;
            OnExplosionEvent();
        }
        
        private void OnExplosionEvent()
        {
            OnExplosion?.Invoke();
        }

        public void PlayCollisionSound(AudioSource collisionSource)
        {
            collisionSource.Stop();
            // Stop then rewind so a rapid sequence of hits restarts the clip rather than being
            // ignored.
            collisionSource.time = 0;
            collisionSource.Play();
        }
    }
}
