/*
 * Despawns a networked object a few ticks after it leaves a trigger tagged "Border", unless it
 * comes back in first, and plays a local particle effect where it left.
 */
using ExtensionMethods;
using Fusion;
using UnityEngine;

namespace Spells
{
    public class DespawnOnBorder : NetworkBehaviour
    {
        [SerializeField] private ParticleSystem despawnEffect;

        [Networked] private Vector3 ExitPoint { get; set; }
        [Networked] private TickTimer FullExited { get; set; }

        private void OnTriggerEnter(Collider other)
        {
            // Without this failsafe, Unity tries to call OnTriggerEnter() on null objects after OnDestroy() was called
            if (!Object || !Object.IsValid)
                return;
            // Re-entering clears any pending exit countdown, and a cleared timer never reports
            // Expired, so the object stays.
            if (other.CompareTag("Border"))
                FullExited = TickTimer.None;
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.CompareTag("Border"))
            {
                // The object despawns only if it stays outside for 5 ticks in a row; entering
                // again within that window resets the timer through OnTriggerEnter.
                FullExited = TickTimer.CreateFromTicks(Runner, 5);

                ExitPoint = other.ClosestPoint(transform.position);
            }
        }

        public override void FixedUpdateNetwork()
        {
            if (FullExited.Expired(Runner))
            {
                var particle = Instantiate(despawnEffect, ExitPoint, Quaternion.identity);
                particle.transform.LookAt(Vector3.zero);
                var psMain = particle.main;
                // The effect is a plain local instance, not a networked one, so the Destroy stop
                // action removes it once it finishes playing.
                psMain.stopAction = ParticleSystemStopAction.Destroy;
                particle.Play();

                Runner.SafeDespawn(Object);
            }
        }
    }
}
