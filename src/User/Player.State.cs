/*
 * Networked player state: only Player sets health, while wand visibility and head lock can be set
 * from anywhere.
 */
using Fusion;

namespace User
{
    public partial class Player
    {
        [Networked] public float Health { get; private set; }

        [Networked] public NetworkBool ShowWand { get; set; }

        [Networked] public NetworkBool HeadLocked { get; set; }
    }
}
