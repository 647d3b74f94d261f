/*
 * Plays one-shot clips. PlayClipAtPoint multiplies the volume by one factor per mixer group, read
 * from an exposed parameter named after the group plus "Volume", and then by specificVolume.
 * PlayClipGlobally builds a temporary non-spatial source routed to one group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Utils
{
    public static class SoundUtils
    {
        public static void PlayClipAtPoint(
            this AudioClip audioClip, Vector3 position, float specificVolume, IEnumerable<AudioMixerGroup> audioMixerGroups)
        {
            float volume = 1f;
            foreach (var mixerGroup in audioMixerGroups)
            {
                
                if (mixerGroup.audioMixer.GetFloat($"{mixerGroup.name}Volume", out var mixerVolume))
                {
                    // Maps the mixer level to a factor: -80 gives 0, 0 gives 0.8 and 20 gives 1.0.
                    // Groups whose parameter is missing add no factor.
                    volume *= (mixerVolume + 80) / 100;
                }
            }

            volume *= specificVolume;

            AudioSource.PlayClipAtPoint(audioClip, position, volume);
        }

        public static void PlayClipGlobally(AudioClip audioClip, float specificVolume, AudioMixerGroup audioMixerGroup)
        {
            GameObject gameObject = new GameObject("SoundEffect");
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();

            audioSource.clip = audioClip;
            audioSource.minDistance = 0.0f;
            audioSource.maxDistance = 1000.0f;
            audioSource.playOnAwake = true;
            audioSource.loop = false;
            audioSource.volume = specificVolume * 1.5f;
            audioSource.spatialBlend = 0f;

            audioSource.outputAudioMixerGroup = audioMixerGroup;
            
            audioSource.Play();
            // The extra 0.2 s lets playback finish before the temporary object is destroyed.
            Object.Destroy(gameObject, audioClip.length + 0.2f);
        }
    }
}
