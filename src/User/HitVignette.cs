/*
 * Shows a fading hit vignette for the player with input authority. Hit starts a networked timer of
 * duration seconds, and Render maps the remaining time to the post-processing volume weight, which
 * is full at the hit and eases to zero.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace User
{
    public class HitVignette : NetworkBehaviour
    {
        private Volume _volume;

        [Networked]
        private TickTimer HitVignetteTimer { get; set; }

        [SerializeField]
        private float duration = 2;

        public override void Spawned()
        {
            _volume = GetComponent<Volume>();
            if (Object.HasInputAuthority)
            {
                _volume.profile.TryGet(out Vignette vignette);
                vignette.active = true;
            }
        }

        public override void Render()
        {
            if (!Object.HasInputAuthority)
            {
                return;
            }
            if (!HitVignetteTimer.Expired(Runner))
            {
                // RemainingTime is null for a timer that isn't running, which gives weight 0. For
                // example, duration 2 with 0.5 s left gives 0.25, which SmoothStep turns into
                // about 0.16.
                float normalizedTime = (HitVignetteTimer.RemainingTime(Runner) ?? 0) / duration;
                _volume.weight = Mathf.SmoothStep(0, 1, normalizedTime);
            }
            else
            {
                _volume.weight = 0;
            }
        }

        public void Hit()
        {
            HitVignetteTimer = TickTimer.CreateFromSeconds(Runner, duration);
        }
    }
}
