using System;
using System.Collections.Generic;
using System.Linq;
using ExtensionMethods;
using Fusion;
using UnityEngine;
using UnityEngine.Audio;
using User;
using Utils;
using Xr;

namespace Spells.Phantom
{
    [RequireComponent(typeof(GrabbableObject), typeof(TimedDespawn), typeof(VelocityBuffer), typeof(Rigidbody), typeof(Collider))]
    [OrderAfter(typeof(TimedDespawn))]
    public class PhantomBase : NetworkBehaviour, ISpellInit, IBeforeDespawn, IDeflectable
    {
        [SerializeField] private float heightAboveGround;
        [SerializeField] private float timeTillDespawnAfterDrop;
        [SerializeField] private ParticleSystem spawnParticleSystem;
        [SerializeField] private float acceleration = 2.0f;
        
        [SerializeField] private List<AudioMixerGroup> despawnedAudioMixerGroups;
        [SerializeField] private AudioClip despawnedAudioClip;
        
        [SerializeField] [Range(0f, 1f)] private float despawnedAudioVolume;
        
        private CooldownTrigger _cooldownTrigger;
        private GrabbableObject _grabbableObject;
        private Rigidbody _rigidbody;
        private TimedDespawn _timedDespawn;

        /// <summary>
        /// Upward speed accumulated while kinematic; never reset, so repeated deflections keep
        /// lifting faster.
        /// </summary>
        [Networked] private float Velocity { get; set; }

        public void OnBeforeDespawn()
        {
            // Only trigger the cooldown when the phantom is grabbed at despawn, otherwise just despawn without activating cooldown
            if (_grabbableObject.IsGrabbed())
                _cooldownTrigger.Trigger();
        }

        public void OnDeflection()
        {
            // Subtracting gravity times DeltaTime cancels a tick of gravity, so the dynamic body
            // gains acceleration per second upward.
            if (!_rigidbody.isKinematic) _rigidbody.velocity += Vector3.up * (acceleration * Runner.DeltaTime) - Physics.gravity * Runner.DeltaTime;
            else
            {
                Velocity += acceleration * Runner.DeltaTime;
                transform.position += Vector3.up * (Velocity * Runner.DeltaTime);
            }
                
        }

        public void Init()
        {
            // Don't use a networked transform as it wouldn't seem to work nicely on incremental server spawns
            // Head with position and rotation of head will be used
            var head = Runner.GetPlayerObject(Object.InputAuthority).GetComponent<Player>().Head.transform;
            
            // Phantom will start right after the head of where shoot was performed
            var headPosition = head.position;
            var headWantedForwardTranslation = head.forward * 0.5f;
            // Try to raycast down to the ground to fly upwards more to prevent collision with ground if shot is down
            var ground = headPosition.RaycastToGround();
            // Adds the ground height to the serialized offset; Init must run only once per spawn
            // or the offset would stack.
            if (ground != null) heightAboveGround += ground.Value.y;
            
            var t = transform;
            t.position = new Vector3(headPosition.x, heightAboveGround, headPosition.z) + headWantedForwardTranslation;
            // Only the head's yaw is kept so the phantom stays upright.
            t.rotation = Quaternion.Euler(new Vector3(0, head.eulerAngles.y, 0));
        }

        public override void Spawned()
        {
            _cooldownTrigger = GetComponent<CooldownTrigger>();
            _timedDespawn = GetComponent<TimedDespawn>();
            _rigidbody = GetComponent<Rigidbody>();
            
            // Start cooldown now as placing the phantom is almost guaranteed
            _cooldownTrigger.CooldownManager.ActivateCooldown(_timedDespawn.InitialSecondsTillDespawn);
            
            _grabbableObject = GetComponent<GrabbableObject>();
            _grabbableObject.Grab += OnGrab;
            
            // Start fall with gravity as soon as the player did not grab it anymore
            _grabbableObject.Drop += OnDrop;
            spawnParticleSystem.Play();
        }

        private void OnGrab()
        {
            // Disable collider so that other players can grab it, too
            GetComponent<Collider>().enabled = false;
                
            // Can't despawn with object
            _timedDespawn.ShouldDespawn = false;
                
            // Deactivate cooldown that goes to forever so that the phantom can be used again
            _cooldownTrigger.CooldownManager.ActivateCooldown(3600);
        }

        private void OnDrop()
        {
            // Disabling grabbing means a dropped phantom cannot be picked up again.
            _grabbableObject.Enabled = false;
            
            // For other players to be able to interact with it, too, set collider
            GetComponentsInChildren<Collider>().ToList().ForEach(c =>
            {
                c.enabled = true;
                c.isTrigger = false;
            });
            
            _rigidbody.isKinematic = false;
            _rigidbody.velocity = GetComponent<VelocityBuffer>().GetAverageVelocity();
            
            // Restart despawn timer in object's due to the new situation 
            _timedDespawn.Restart(timeTillDespawnAfterDrop);
            
            // Start cooldown now because the player let the spell fly away now
            _cooldownTrigger.Trigger();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Use non-moving prefab for sound because we didn't play a spawn sound and aren't able to interact with the destroyed prefab anymore
            SoundUtils.PlayClipAtPoint(despawnedAudioClip, transform.position, despawnedAudioVolume, despawnedAudioMixerGroups);
        }
    }
}
