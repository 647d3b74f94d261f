using System.Linq;
using Spells;
using UnityEngine;

namespace VFX
{
    public class SaveParticleSystemsOnDestroy : MonoBehaviour, IBeforeDespawn
    {
        /// <summary>
        /// Most SaveParticlesOnDestroy classes are awkward, but this one makes sense.
        /// Warning: Any Rigidbodies will not be transfered to its parent since it seems to be impossible for ParticleSystems
        /// to have a Rigidbody (weird things will happen). This may be circumvented in the future if it proves to be important.
        ///
        /// For this to work the object must be despawned by the Caster (otherwise callbacks aren't triggered).
        /// </summary>
        public void OnBeforeDespawn()
        {
            // Every ParticleSystem under this object, including one on the object itself, is
            // detached so it can outlive the despawn.
            foreach (var particleSystem in GetComponentsInChildren<ParticleSystem>())
            {
                // Save the scale so it won't ruin the results
                var transform = particleSystem.transform;
                // Detaching keeps world scale by rewriting localScale. Restoring the old value
                // drops any scale the former parents applied.
                var scale = transform.localScale;
                transform.SetParent(null);
                transform.localScale = scale;

                // Make sure the particle system doesnt need an object to emit anymore, this is a bit hardcoded,
                // but we can't possibly be aware of any other cases. Note that if one could spawn this at multiple places
                // then this simply will not work as the Object should fly to that place itself.

                // Disable the shape, since the object may be destroyed when there is no way to have particles sqirting from an object
                var shapeModule = particleSystem.shape;
                var shapeType = shapeModule.shapeType;
                if (shapeType == ParticleSystemShapeType.MeshRenderer) shapeModule.enabled = false;

                // Make sure the object only disappear after all particles are GC'ed
                ParticleSystem.MainModule main = particleSystem.main;
                // Only a stop action of None is replaced, so Callback or Disable set in the
                // inspector are kept.
                if (main.stopAction == ParticleSystemStopAction.None) main.stopAction = ParticleSystemStopAction.Destroy;
                
                // StopEmitting lets live particles finish their lifetime. Passing true also stops
                // child systems.
                particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);

                // A system with no live particles is destroyed now instead of being left to its
                // stop action.
                if (!particleSystem.IsAlive(true))
                {
                    Destroy(particleSystem.gameObject);
                }
            }
        }
    }
}
