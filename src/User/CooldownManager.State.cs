/*
 * Networked cooldown flag and cooldown time, both set only by CooldownManager itself.
 */
using Fusion;

namespace User
{
    public partial class CooldownManager
    {
        [Networked] public NetworkBool IsCooldownActive { get; private set; }

        [Networked] public float CooldownTime { get; private set; }
    }
}
