/*
 * Despawns its object once a networked countdown runs out, as long as ShouldDespawn stays true;
 * grabbable spells clear that flag while held and call Restart with a new duration after release.
 */
using ExtensionMethods;
using Fusion;
using UnityEngine;

namespace Spells
{
    public class TimedDespawn : NetworkBehaviour
    {
        [SerializeField] private float secondsTillDespawn;
        public float InitialSecondsTillDespawn => secondsTillDespawn;

        [Networked] public NetworkBool ShouldDespawn { get; set; }
        [Networked] private TickTimer TimeToDespawn { get; set; }
        /// <summary>
        /// Holds the last restart duration, which the log prints.
        /// </summary>
        [Networked] private float SecondsTillDespawn { get; set; }

        public override void Spawned() 
        {
            SecondsTillDespawn = secondsTillDespawn;
            TimeToDespawn = TickTimer.CreateFromSeconds(Runner, secondsTillDespawn);
            ShouldDespawn = true;
        }

        public void Restart(float timeToDespawn)
        {
            // Turns despawning back on, so an object that was paused by a grab counts down again
            // from the new duration.
            ShouldDespawn = true;
            SecondsTillDespawn = timeToDespawn;
            TimeToDespawn = TickTimer.CreateFromSeconds(Runner, SecondsTillDespawn);
        }
        public override void FixedUpdateNetwork()
        {
            if (ShouldDespawn)
            {
                // A paused object whose timer ran out in the meantime despawns on the first tick
                // ShouldDespawn is true again; a timer that is not running also counts as done.
                if (TimeToDespawn.ExpiredOrNotRunning(Runner))
                {
                    Debug.Log($"Timed Despawn after {SecondsTillDespawn}s");
                    Runner.SafeDespawn(Object);
                }
            }
        }
    }
}
