/*
 * Gathers the local player's XR input for Fusion. Update reads the controller buttons every frame
 * into _networkInputData, while OnInput, which Fusion calls through NetworkEvents, adds head and
 * controller poses at that moment and sends the whole struct. Tracked positions are moved from
 * this rig's space onto the character's XrRigTargetPosition.
 */
using Network;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Xr
{
    public partial class PlayerInputHandler : MonoBehaviour
    {
        [SerializeField] private Transform head;

        [SerializeField] private XrController leftController;
        [SerializeField] private XrController rightController;


        private User.Character _character;

        private Fusion.NetworkRunner _runner;

        private void Start()
        {
            _runner = FindObjectOfType<Fusion.NetworkRunner>();
            // Start expects a NetworkRunner with NetworkEvents in the scene; OnInput is only
            // called once this listener is added.
            _runner.GetComponent<Fusion.NetworkEvents>().OnInput.AddListener(OnInput);
        }

        private void Update()
        {
            leftController.UpdateInput(ref _networkInputData.LeftController);
            rightController.UpdateInput(ref _networkInputData.RightController);
        }

        private void SetControllerTransform(XrController xrController, ref NetworkController networkController)
        {
            var controllerTransform = xrController.transform;
            networkController.Position = CorrectPosition(controllerTransform.position);
            networkController.Rotation = controllerTransform.rotation;
        }

        private void OnInput(Fusion.NetworkRunner runner, Fusion.NetworkInput inputDataContainer)
        {
            _networkInputData.Head.Position = CorrectPosition(head.position);
            _networkInputData.Head.Rotation = head.rotation;

            SetControllerTransform(leftController, ref _networkInputData.LeftController);
            SetControllerTransform(rightController, ref _networkInputData.RightController);

            inputDataContainer.Set(_networkInputData);
        }

        /// <summary>
        /// Rebases a tracked point from this transform onto the character's rig target; with this
        /// transform at (1,0,0), a head at (1,1.7,0) and a target of (5,0,3), the result is
        /// (5,1.7,3).
        /// </summary>
        private Vector3 CorrectPosition(Vector3 original)
        {
            if (_character == null)
            {
                _character = _runner.GetPlayerObject(_runner.LocalPlayer)?.GetComponentInChildren<User.Character>();

                if (_character == null)
                {
                    // Until the local player object with a Character exists, raw positions are
                    // sent and the lookup is tried again on the next call.
                    return original;
                }
            }

            var position = _character.XrRigTargetPosition;

            position += original - transform.position;

            return position;
        }
    }
}
