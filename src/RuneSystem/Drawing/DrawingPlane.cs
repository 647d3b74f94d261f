/*
 * Keeps a plane through this object's position, facing its forward axis, and maps world points
 * onto it as 2D local X/Y coordinates; UpdatePlane must run before projecting, since Spawned only
 * creates a default plane.
 */
using Fusion;
using UnityEngine;

namespace RuneSystem.Drawing
{
    public class DrawingPlane : NetworkBehaviour
    {
        public Plane Plane => _drawingPlane;
        private Plane _drawingPlane;

        public override void Spawned()
        {
            _drawingPlane = new Plane();
        }

        public void UpdatePlane()
        {
            var cachedTransform = transform;
            _drawingPlane.SetNormalAndPosition(cachedTransform.forward, cachedTransform.position);
        }

        public Vector2 ProjectToPlane(Vector3 point)
        {
            var projectedPoint = _drawingPlane.ClosestPointOnPlane(point);
            // After projection the point lies on the plane, so its local z is close to zero and
            // only x and y are kept.
            var localPoint = transform.InverseTransformPoint(projectedPoint);
            return new Vector2(localPoint.x, localPoint.y);
        }
    }
}
