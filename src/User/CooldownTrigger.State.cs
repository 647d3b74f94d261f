/*
 * Networked reference to a CooldownManager, which is assigned only inside CooldownTrigger.
 */
using Fusion;

namespace User
{
    public partial class CooldownTrigger
    {
        [Networked] public CooldownManager CooldownManager { get; private set; }
    }
}
