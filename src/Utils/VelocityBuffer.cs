/*
 * Keeps a rolling window of per-tick velocities and returns their mean. Each sample is the change
 * in position since the previous tick divided by the runner's tick length. Spawned must run before
 * the first FixedUpdateNetwork, or the first sample is measured from the zero vector.
 */
using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Samples this object's velocity every tick and averages the last samples.
    /// </summary>
    public class VelocityBuffer : NetworkBehaviour
    {
        [SerializeField] private int bufferSize = 10;

        private readonly Queue<Vector3> _velocities = new Queue<Vector3>();
        private Vector3 _lastPosition;

        public override void Spawned()
        {
            _lastPosition = transform.position;
        }

        public override void FixedUpdateNetwork()
        {
            Vector3 position = transform.position;
            // Example: at 1/60 s per tick, moving 0.1 units gives 6 units per second.
            _velocities.Enqueue((position - _lastPosition) / Runner.DeltaTime);
            if (_velocities.Count > bufferSize)
            {
                _velocities.Dequeue();
            }

            _lastPosition = position;
        }

        public Vector3 GetAverageVelocity()
        {
            if (_velocities.Count == 0)
            {
                return Vector3.zero;
            }

            return _velocities.Aggregate(Vector3.zero, (sum, velocity) => sum + velocity) / _velocities.Count;
        }
    }
}
