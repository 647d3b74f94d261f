/*
 * Copies the grab button state for this hand's controller from each tick's network input into
 * IsGrabButtonPressed; on a tick without input, the last value stays.
 */
using Fusion;
using UnityEngine;

namespace User
{
    public partial class Hand : NetworkBehaviour
    {
        [SerializeField]
        private Handedness handedness;

        public Handedness Handedness => handedness;

        public override void FixedUpdateNetwork()
        {
            if (!GetInput(out Network.NetworkInputData inputData))
            {
                return;
            }
            var wrapper = Network.NetworkControllerWrapper.GetController(inputData, handedness);
            IsGrabButtonPressed = wrapper.IsGrabPressed;
        }
    }
}
