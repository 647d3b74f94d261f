using UnityEngine;

namespace Utils
{
    public static class Vector3Utils
    {
        /// <summary>
        /// Rotates a point around a given pivot by the rotation a quaternion represents.
        /// </summary>
        /// <param name="point">The point to rotate</param>
        /// <param name="pivot">The pivot the point will be rotate around</param>
        /// <param name="rotation">The rotation, usually stored inside a Quaternion, or Transform.rotation</param>
        /// <returns>the rotated point</returns>
        public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Quaternion rotation)
        {
            // The offset from the pivot is rotated, then shifted back. Example: point (1,0,0),
            // pivot at origin, 90° about Y gives (0,0,-1).
            return (rotation * (point - pivot)) + pivot;
        }

        public static Vector3 GetClosestPointOnFiniteLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
        {
            Vector3 lineDirection = lineEnd - lineStart;
            float magnitude = lineDirection.magnitude;
            lineDirection.Normalize();
            // Clamping to [0, length] keeps the result on the segment. Example: start (0,0,0), end
            // (2,0,0), point (5,1,0) gives (2,0,0). If start equals end, the result is lineStart.
            float projection = Mathf.Clamp(Vector3.Dot(point - lineStart, lineDirection), 0f, magnitude);
            return lineStart + lineDirection * projection;
        }
    }
}
