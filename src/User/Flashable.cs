/*
 * Flash sets a networked flag and duration. The next FixedUpdateNetwork consumes the flag, starts
 * a timer of that length and sets post exposure to its maximum. Render then fades the exposure
 * toward zero with SmoothStep as the remaining fraction falls; for example, at 0.5 s left of 2 s
 * the fraction is 0.25, giving 0.15625 of the maximum. Expiry clears the timer and duration. Only
 * the input-authority peer creates the volume, so only the flashed player's view changes.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace User
{
    public class Flashable : NetworkBehaviour
    {
        [SerializeField]
        private float maxPostExposure;

        private ColorAdjustments _colorAdjustments;
        
        [Networked] private TickTimer FlashTimer { get; set; }
        [Networked] private NetworkBool IsFlashed { get; set; }
        [Networked] private float Duration { get; set; }

        public override void Spawned()
        {
            if (Object.HasInputAuthority)
            {
                var globalVolume = gameObject.AddComponent<Volume>();
                // A higher priority lets this volume win over scene volumes of lower priority.
                globalVolume.priority = 100;
                _colorAdjustments = globalVolume.profile.Add<ColorAdjustments>();
            }

            FlashTimer = TickTimer.None;
        }

        public override void FixedUpdateNetwork()
        {
            
            if (IsFlashed)
            {
                IsFlashed = false;
                FlashTimer = TickTimer.CreateFromSeconds(Runner, Duration);
                
                // Null on peers without input authority, where only the timer state is tracked.
                if (_colorAdjustments != null)
                {
                    _colorAdjustments.postExposure.overrideState = true;
                    _colorAdjustments.postExposure.value = maxPostExposure;
                }
            }
            
            if (FlashTimer.Expired(Runner))
            {
                FlashTimer = TickTimer.None;
                Duration = 0;
                
            }
        }

        public override void Render()
        {
            if (!Object.HasInputAuthority) return;
            if (FlashTimer.IsRunning)
            {
                var remainingTimePercent = (FlashTimer.RemainingTime(Runner) ?? 0) / Duration;
                _colorAdjustments.postExposure.value = Mathf.SmoothStep(0f, maxPostExposure, remainingTimePercent);
            }
            else
            {
                _colorAdjustments.postExposure.value = 0f;
            }
        }

        public void Flash(float duration)
        {
            Debug.Log("Flash Player " + Object.InputAuthority + " for " + duration + "s");
            IsFlashed = true;
            Duration = duration;
        }
    }
}
