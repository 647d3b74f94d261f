/*
 * A plain field, outside networked state, holding the last rune's original positions.
 */
using UnityEngine;

namespace RuneSystem.Drawing
{
    public partial class RuneManager
    {
        private Vector2[] _lastRuneOriginalPositions;
    }
}
