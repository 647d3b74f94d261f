/*
 * A networked tick timer gates rune drawing. ActivateCooldown starts the timer and blocks drawing;
 * FixedUpdateNetwork re-enables drawing on expiry and clears the timer; ResetCooldown cancels at
 * once. debugNoCooldown skips ticking and activation but not ResetCooldown.
 */
using Fusion;
using RuneSystem.Drawing;
using UnityEngine;

namespace User
{
    public partial class CooldownManager : NetworkBehaviour
    {
        [SerializeField]
        private bool debugNoCooldown;
        private RuneManager _runeManager;
        [Networked] private TickTimer CooldownTimer { get; set; }
        /// <summary>
        /// Reads as 0 when the timer is not running.
        /// </summary>
        public float RemainingTime => CooldownTimer.RemainingTime(Runner) ?? 0;

        public override void Spawned()
        {
            _runeManager = GetComponentInChildren<RuneManager>();
        }

        public override void FixedUpdateNetwork()
        {
            if (debugNoCooldown) return;
            if (CooldownTimer.Expired(Runner))
            {
                IsCooldownActive = false;
                _runeManager.MayDraw = true;
                // Resetting to None keeps the expiry branch from repeating and makes IsRunning
                // false.
                CooldownTimer = TickTimer.None;
            }

            // Re-applied every tick while the timer runs, so drawing stays blocked even if MayDraw
            // was set elsewhere.
            if (CooldownTimer.IsRunning)
            {
                _runeManager.MayDraw = false;
            }
        }

        public void ActivateCooldown(float cooldownInSec)
        {
            if (debugNoCooldown) return;
            IsCooldownActive = true;
            CooldownTime = cooldownInSec;
            _runeManager.MayDraw = false;
            
            Debug.Log("Activate Cooldown with: " + cooldownInSec + "s");
            
            CooldownTimer = TickTimer.CreateFromSeconds(Runner, cooldownInSec);
        }

        public void ResetCooldown()
        {
            IsCooldownActive = false;
            CooldownTime = 0;
            _runeManager.MayDraw = true;
            CooldownTimer = TickTimer.None;
        }
    }
}
