/*
 * Wraps a NetworkController snapshot for each hand. The left controller keeps its primary 2D axis
 * as a movement vector, while the right one reduces that same axis to four directional press flags
 * using the nearest cardinal direction. Both add their own values to the base ToString output.
 */
using UnityEngine.XR.Interaction.Toolkit.Inputs;
using UnityEngine;

namespace Network
{
    public partial class NetworkControllerWrapper
    {
        public class LeftController : NetworkControllerWrapper
        {
            public LeftController(NetworkController networkController) : base(networkController)
            {
                // The axis is read once in the constructor, so Move does not follow later changes
                // to the controller.
                Move = networkController.Primary2DAxis;
            }

            public Vector2 Move { get; }

            public override string ToString()
            {
                return $"{base.ToString()}, {nameof(Move)}: {Move}";
            }
        }

        public class RightController : NetworkControllerWrapper
        {
            public RightController(NetworkController networkController) : base(networkController)
            {
                Vector2 move = networkController.Primary2DAxis;

                // An exactly centred stick skips the mapping and leaves the four flags untouched
                // here.
                if(move != Vector2.zero)
                {
                    // Each flag compares a nearest-cardinal lookup on the same vector, so the
                    // direction the stick points closest to decides which flag is set.
                    IsUpPressed = CardinalUtility.GetNearestCardinal(move) == Cardinal.North;
                    IsRightPressed = CardinalUtility.GetNearestCardinal(move) == Cardinal.East;
                    IsDownPressed = CardinalUtility.GetNearestCardinal(move) == Cardinal.South;
                    IsLeftPressed = CardinalUtility.GetNearestCardinal(move) == Cardinal.West;
                }
            }

            public override string ToString()
            {
                return $"{base.ToString()}, {nameof(IsUpPressed)}: {IsUpPressed}, {nameof(IsRightPressed)}: {IsRightPressed}, {nameof(IsLeftPressed)}: {IsLeftPressed}, {nameof(IsDownPressed)}: {IsDownPressed}";
            }
        }
    }
}
