/*
 * Networked grab state: only Hand sets the button-pressed flag, while HasGrabbed can be set from
 * anywhere.
 */
using Fusion;

namespace User
{
    public partial class Hand
    {
        [Networked] public NetworkBool IsGrabButtonPressed { get; private set; }

        [Networked] public NetworkBool HasGrabbed { get; set; }
    }
}
