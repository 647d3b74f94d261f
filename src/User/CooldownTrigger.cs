/*
 * Carries a networked cooldown length and a manager reference from PrepareTrigger to Trigger.
 * GetCooldown packs both so another trigger can be prepared with the same values. Trigger does
 * nothing until a manager has been set.
 */
using Fusion;
using UnityEngine;

namespace User
{
    public partial class CooldownTrigger : NetworkBehaviour
    {
        [Networked] private float Time { get; set; }

        public struct Cooldown
        {
            public readonly CooldownManager CooldownManager;
            public readonly float Time;

            public Cooldown(CooldownManager cooldownManager, float time)
            {
                CooldownManager = cooldownManager;
                Time = time;
            }
        }

        public void PrepareTrigger(Cooldown cooldown)
        {
            Time = cooldown.Time;
            CooldownManager = cooldown.CooldownManager;
            Debug.Log("Prepare Cooldown: " + Time + " " + gameObject.name);
        }

        public void Trigger()
        {
            if (CooldownManager == null) return;
            Debug.Log("Trigger Cooldown");
            CooldownManager.ActivateCooldown(Time);
        }

        public Cooldown GetCooldown()
        {
            return new Cooldown(CooldownManager, Time);
        }
    }
}
