/*
 * A plain field, not networked, holding SnapTurn's last Vector2 value.
 */
using UnityEngine;

namespace User.Movement
{
    public partial class SnapTurn
    {
        private Vector2 _lastValue;
    }
}
