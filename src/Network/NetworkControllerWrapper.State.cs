/*
 * This is a read-only snapshot of one XR controller from a networked input frame. The constructor
 * copies position, rotation and the trigger and grab bits from a NetworkController. GetController
 * picks the left or right controller from a NetworkInputData and wraps it in the matching derived
 * type. Only derived types can set the four direction flags, and nothing here does, so they start
 * false.
 */
using Fusion;
using UnityEngine;
using User;

namespace Network
{
    public partial class NetworkControllerWrapper
    {
        /// <summary>
        /// Each bool is one flag tested with Buttons.IsSet.
        /// </summary>
        public NetworkControllerWrapper(NetworkController networkController)
        {
            Position = networkController.Position;
            Rotation = networkController.Rotation;
            IsTriggerPressed = networkController.Buttons.IsSet(XrControllerButtons.Trigger);
            IsGrabPressed = networkController.Buttons.IsSet(XrControllerButtons.Grab);
        }

        public Vector3 Position { get; }

        public Quaternion Rotation { get; }

        public bool IsTriggerPressed { get; }

        public bool IsGrabPressed { get; }

        public bool IsUpPressed { get; protected set; }

        public bool IsRightPressed { get; protected set; }

        public bool IsDownPressed { get; protected set; }

        public bool IsLeftPressed { get; protected set; }

        /// <summary>
        /// Any handedness other than Left takes the right controller.
        /// </summary>
        public static NetworkControllerWrapper GetController(NetworkInputData input, Handedness handedness)
        {
            return handedness == Handedness.Left
                ? new LeftController(input.LeftController)
                : new RightController(input.RightController);
        }

        /// <summary>
        /// The text covers only the four values the constructor copies and leaves out the direction
        /// flags.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Position)}: {Position}, {nameof(Rotation)}: {Rotation}, {nameof(IsTriggerPressed)}: {IsTriggerPressed}, {nameof(IsGrabPressed)}: {IsGrabPressed}";
        }
    }
}
