/*
 * Each physics step while runes are active, moves projected to the point on the drawing plane
 * closest to the line tracker's tip; otherwise it returns projected to its parent's origin.
 * Without a drawing plane it does nothing.
 */
using UnityEngine;
using RuneSystem.Drawing;

namespace User
{
    public class PlaneProjector : MonoBehaviour
    {
        [SerializeField]
        private RuneManager runeManager;

        [SerializeField]
        private DrawingPlane drawingPlane;

        [SerializeField]
        private Transform projected;

        [SerializeField]
        private LineTracker lineTracker;

        private void FixedUpdate()
        {
            if (drawingPlane == null)
            {
                return;
            }

            if (runeManager.HasActiveRunes)
            {
                projected.position = drawingPlane.Plane
                    .ClosestPointOnPlane(lineTracker.transform.TransformPoint(lineTracker.TipOffset));
            }
            else
            {
                projected.localPosition = Vector3.zero;
            }
        }
    }
}
