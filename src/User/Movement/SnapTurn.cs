/*
 * Turns the local XR rig by 45 degrees around world up when the right stick is flicked sideways.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace User.Movement
{
    public partial class SnapTurn : MonoBehaviour
    {
        [SerializeField]
        private InputActionProperty rightPrimary2DAxis;

        private Player _player;

        private void Start()
        {
            _player = GetComponentInParent<Player>();
            rightPrimary2DAxis.action.Enable();
            rightPrimary2DAxis.action.performed += context =>
            {
                Vector2 stickValue = context.ReadValue<Vector2>();
                // The turn is edge-triggered: it needs the previous value to be zero and a mostly
                // horizontal push. So (0.8, 0.3) from rest turns +45, and holding the stick turns
                // no further until it reads zero again.
                if (_lastValue == Vector2.zero && stickValue != Vector2.zero && Mathf.Abs(stickValue.x) > Mathf.Abs(stickValue.y))
                {
                    if (stickValue.x > 0)
                    {
                        Turn(45);
                    }
                    else
                    {
                        Turn(-45);
                    }
                }
                _lastValue = stickValue;
            };
        }

        private void Turn(float angle)
        {
            // XRRigInstance is set only for the player with input authority, so elsewhere this
            // does nothing.
            if (_player.XRRigInstance != null)
            {
                _player.XRRigInstance.transform.Rotate(Vector3.up, angle);
            }
        }
    }
}
