/*
 * Reads one controller's stick, grab and trigger into a NetworkController struct. Analog grab and
 * trigger become pressed bits when above the Input System's default press point, each reading is
 * added to a buffer, and the buttons sent are what MajorityButtons returns, which can differ from
 * this frame's raw press.
 */
using Fusion;
using Network;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Xr
{
    public class XrController : MonoBehaviour
    {
        /// <summary>
        /// Number of readings the NetworkButtonsBuffer is created with in Awake.
        /// </summary>
        [SerializeField] private int networkButtonsBufferSize = 5;
        [SerializeField] private InputActionProperty primary2DAxis;

        [SerializeField] private InputActionProperty grab;

        [SerializeField] private InputActionProperty trigger;

        [SerializeField] private InputActionAsset actionMap;

        private NetworkButtonsBuffer<XrControllerButtons> _buttonsBuffer;

        private void Awake()
        {
            _buttonsBuffer = new NetworkButtonsBuffer<XrControllerButtons>(networkButtonsBufferSize);
        }

        protected void OnEnable()
        {
            // Enables the whole action asset, not only the three actions below.
            actionMap.Enable();
        }

        protected void OnDisable()
        {
            actionMap.Disable();
        }

        public void UpdateInput(ref NetworkController networkController)
        {
            networkController.Primary2DAxis = primary2DAxis.action.ReadValue<Vector2>();
            bool grabInput = grab.action.ReadValue<float>() > InputSystem.settings.defaultButtonPressPoint;
            bool triggerInput = trigger.action.ReadValue<float>() > InputSystem.settings.defaultButtonPressPoint;
            NetworkButtons buttons = new NetworkButtons();
            buttons.Set(XrControllerButtons.Grab, grabInput);
            buttons.Set(XrControllerButtons.Trigger, triggerInput);
            _buttonsBuffer.AddNetworkButtons(buttons);
            networkController.Buttons = _buttonsBuffer.MajorityButtons();
        }
    }
}
