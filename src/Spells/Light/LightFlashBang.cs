/*
 * Turns a grenade's explosion into a flash. When GrenadeBase raises OnExplosion, each active
 * player whose head has a clear line to the grenade and faces it closely enough is blinded for a
 * time scaled by how directly they look at it. The grenade then plays its explosion sound, adds a
 * tinnitus clip for the local character when that character is near enough, and despawns. Spawned
 * caches the local character's transform for that distance check.
 */
using System.Collections.Generic;
using Fusion;
using ExtensionMethods;
using UnityEngine;
using UnityEngine.Audio;
using Utils;
using VFX;

namespace Spells.Light
{
    [RequireComponent(typeof(GrenadeBase))]
    public class LightFlashBang : NetworkBehaviour, ISpellShouldTriggerCollision
    {
        [SerializeField] private float maxFlashTime;
        [SerializeField] private float dotProductThreshold;
        [SerializeField] private List<AudioMixerGroup> audioMixerGroups;
        [SerializeField] private AudioClip audioClip;
        [SerializeField] [Range(0f, 1f)] private float audioVolume;

        [SerializeField] private float maxTinitusDistance;
        [SerializeField] private AudioMixerGroup audioMixerGroupTinitus;
        [SerializeField] private AudioClip audioClipTinitus;
        [SerializeField] [Range(0f, 1f)] private float audioVolumeTinitus;

        private Transform _characterTransform;
        
        public override void Spawned()
        {
            GetComponent<GrenadeBase>().OnExplosion += FlashPlayers;

            _characterTransform = Runner.GetPlayerObject(Runner.LocalPlayer).GetComponentInChildren<User.Character>()
                .transform;
        }

        private void FlashPlayers()
        {
            // check if the player is affected by the flash
            foreach (PlayerRef playerRef in Runner.ActivePlayers)
            {
                Transform head = Runner.GetPlayerObject(playerRef).GetComponent<User.Player>().Head.transform;

                Vector3 eyePosition = head.position;
                Vector3 position = transform.position;

                Vector3 direction = Vector3.Normalize(eyePosition - position);
                float headDistance = Vector3.Distance(eyePosition, position);

                // The ray starts 1.1 times the grenade's x scale along the direction, just outside
                // its own surface, so it does not hit the grenade itself.
                Vector3 positionPadding = direction * (transform.localScale.x * 1.1f);
                if (Physics.Raycast(position + positionPadding, direction, out RaycastHit hit, 1000f, -1,
                        QueryTriggerInteraction.Ignore))
                {
                    // Anything closer than the head that is not in the head's own hierarchy blocks
                    // the view, so that player is skipped.
                    if (hit.distance < headDistance && hit.transform.root != head.root)
                    {
                        continue;
                    }
                }

                Vector3 directionToAttack = Vector3.Normalize(position - eyePosition);

                float dotProduct = Vector3.Dot(head.forward, directionToAttack);
                if (dotProduct <= dotProductThreshold)
                {
                    continue;
                }

                // Maps dot products between the threshold and 1 onto the range 0 to 1: a threshold
                // of 0.5 and a dot of 0.8 give 0.3 / 0.5 = 0.6, so the flash lasts 0.6 *
                // maxFlashTime.
                float dotRange = 1f - dotProductThreshold;
                float lookFactor = (dotProduct - dotProductThreshold) / dotRange;
                float flashTime = maxFlashTime * lookFactor;
                Runner.GetPlayerObject(playerRef).GetComponentInChildren<User.Flashable>().Flash(flashTime);
            }

            SoundUtils.PlayClipAtPoint(audioClip, transform.position, audioVolume, audioMixerGroups);
            
            float distance = Vector3.Distance(transform.position, _characterTransform.position);
            // Volume falls linearly from full at the grenade to zero at maxTinitusDistance, and a
            // value of 0 or less turns tinnitus off.
            if (maxTinitusDistance > 0 && distance < maxTinitusDistance)
            {
                SoundUtils.PlayClipGlobally(audioClipTinitus, audioVolumeTinitus * (1 - (distance / maxTinitusDistance)),
                    audioMixerGroupTinitus);
            }
            
            
            Runner.SafeDespawn(Object);
        }
    }
}
