/*
 * Keeps the MasterVolume parameter of several AudioMixers in step, restores it from PlayerPrefs
 * keyed by mixer name, and shows the average as a percentage. Buttons call IncreaseVolume and
 * DecreaseVolume, which step every mixer by 5 dB within -80 to 20 dB and save the new value at
 * once. While enabled, a coroutine refreshes the label every half second, so changes made by other
 * code also appear.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;

namespace Xr.Gui
{
    public class AudioMenu : MonoBehaviour
    {
        [SerializeField] private List<AudioMixer> audioMixers;

        [SerializeField] private TextMeshPro volumeText;

        private void Awake()
        {
            foreach (var audioMixer in audioMixers)
            {
                // A mixer with no saved key keeps the value it was authored with.
                if (PlayerPrefs.HasKey(audioMixer.name))
                {
                    var savedVolume = PlayerPrefs.GetFloat(audioMixer.name);
                    audioMixer.SetFloat("MasterVolume", savedVolume);
                }
            }
        }

        private void OnEnable()
        {
            StartCoroutine(VolumeUpdate(0.5f));
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        private IEnumerator VolumeUpdate(float updateFrequencyInSeconds)
        {
            var waitTime = new WaitForSeconds(updateFrequencyInSeconds);
            while (true)
            {
                ShowVolume();
                yield return waitTime;
            }
        }

        public void IncreaseVolume()
        {
            ChangeVolume(5f);
        }

        public void DecreaseVolume()
        {
            ChangeVolume(-5f);
        }

        private void ChangeVolume(float change)
        {
            foreach (var audioMixer in audioMixers)
            {
                audioMixer.GetFloat("MasterVolume", out var volume);
                // The range -80 to 20 dB maps onto the shown 0 to 100 percent, and each 5 dB step
                // moves the label by 5 points.
                var clampedVolume = Mathf.Clamp(volume + change, -80, 20);
                audioMixer.SetFloat("MasterVolume", clampedVolume);
                PlayerPrefs.SetFloat(audioMixer.name, clampedVolume);
                PlayerPrefs.Save();
            }
            ShowVolume();
        }

        private void ShowVolume()
        {
            var accumulator = 0f;
            foreach (var audioMixer in audioMixers)
            {
                audioMixer.GetFloat("MasterVolume", out var volume);
                accumulator += volume;
            }

            // Maps the average dB onto 0..1 by adding 80 and dividing by 100; an average of -30 dB
            // gives 0.5 and is shown as 50%.
            var masterVolume = (accumulator / audioMixers.Count + 80) / 100;

            // Seven significant digits, as Unity's runtime prints a float: 60.000004 reads 60.
            volumeText.text = $"{masterVolume * 100:G7}%";
        }
    }
}
