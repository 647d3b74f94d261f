using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public static class ExtPhysics
    {
        /// <summary>
        /// Extended raycast that follows a curve produced by properties instead of a drawn line.
        /// </summary>
        /// <param name="origin"> The origin of the raycast, usually the end of a weapon. </param>
        /// <param name="direction"> The direction the projectile travels at start of the cast. </param>
        /// <param name="gravityDirection"> Direction and strength of gravity applied to the projectile. </param>
        /// <param name="smoothness">
        /// The amount of steps used for calculating the curved trajectory.
        /// Higher values result in smoother movement but have a performance impact.
        /// </param>
        /// <param name="hitInfo"> The RaycastHit struct containing the data of a successful hit. </param>
        /// <param name="maxDistance"> The maximum distance in meters the projectile travels before it is destroyed if no hit is detected. </param>
        /// <param name="layerMask"> Layers the projectile is able to collide with. </param>
        /// <param name="points"> The points that saved the position of the projectile while moving. Used to clear trails later. </param>
        /// <returns> True if hitInfo contains a valid hit. </returns>
        public static bool CurveCast(
            Vector3 origin, Vector3 direction, Vector3 gravityDirection,
            int smoothness, out RaycastHit hitInfo, float maxDistance, int layerMask, out List<Vector3> points)
        {
            //This is a workaround, we have to set a finite value for distance otherwise the gravity would take it down
            //for too long and the projectile wouldn't move away from the player anymore, resulting in more and more bullet overdraw.
            //When infinity is applied as a value nothing will be displayed.          
            if (float.IsPositiveInfinity(maxDistance))
            {
                maxDistance = 500;
            }


            Vector3 start = origin;
            Vector3 end = origin;
            // The first step is 1/smoothness metres long, so smoothness must be positive. Example:
            // smoothness 10 gives 0.1 m steps.
            Vector3 diff = direction.normalized / smoothness;
            List<Vector3> curvePoints = new List<Vector3>();
            float distance = 0;
            do
            {
                // Each step's start point is recorded. The end point of the final step is never
                // added.
                curvePoints.Add(end);
                start = end;
                // Each step adds gravity * fixedDeltaTime / smoothness², and diff carries it
                // forward, so the path bends more and more. Example: gravity (0,-9.81,0),
                // fixedDeltaTime 0.02, smoothness 10 adds about -0.00196 m per step.
                end = start + diff + gravityDirection * Time.fixedDeltaTime / (smoothness * smoothness);
                diff = end - start;
                distance += diff.magnitude;
            } while (!Physics.Raycast(start, diff, out hitInfo, diff.magnitude, layerMask) && distance < maxDistance);

            points = curvePoints;
            // This repeats the last segment's raycast, so it is true only when the loop ended on a
            // hit. On a miss, hitInfo holds the empty result.
            return Physics.Raycast(start, diff, diff.magnitude, layerMask);
        }

        /// <returns>The closest hit</returns>
        public static Vector3? RaycastToGround(this Vector3 origin)
        {
            // This mask covers every layer except Player. If no layer has that name, NameToLayer
            // returns -1, the shift gives bit 31, and layer 31 is excluded instead.
            var layerMask = ~(1 << LayerMask.NameToLayer("Player"));
            
            // Only hits within 100 m straight down count, and triggers are ignored. Otherwise the
            // result is null.
            if (Physics.Raycast(origin, Vector3.down, out var hitInfo, 100, layerMask, QueryTriggerInteraction.Ignore))
            {
                return hitInfo.point;
            }

            return null;
        }

    }
}
