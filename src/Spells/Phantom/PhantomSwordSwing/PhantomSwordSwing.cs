/*
 * Moves a spawned sword slice straight along its forward axis at movementSpeed units per second,
 * scaled by Runner.DeltaTime on each network tick, and plays a sound where the slice is when it
 * despawns.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using UnityEngine.Audio;
using Utils;

namespace Spells.Phantom.PhantomSwordSwing
{
    public class PhantomSwordSwing : NetworkBehaviour
    {
        [SerializeField] private float movementSpeed;
        
        [SerializeField] private List<AudioMixerGroup> despawnedAudioMixerGroups;
        [SerializeField] private AudioClip despawnedAudioClip;
        [SerializeField] [Range(0f, 1f)] private float despawnedAudioVolume;

        public override void FixedUpdateNetwork()
        {
            Transform thisTransform = transform;
            // At a speed of 10 and a 1/60 s tick, the slice advances about 0.167 units per tick.
            thisTransform.position += thisTransform.forward * (movementSpeed * Runner.DeltaTime);
        }
        
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            SoundUtils.PlayClipAtPoint(despawnedAudioClip, transform.position, despawnedAudioVolume, despawnedAudioMixerGroups);
        }
    }
}
