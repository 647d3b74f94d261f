/*
 * Holds LineTracker's state: an Inspector-set tip offset, plus networked last 2D position, current
 * rune and current effect.
 */
using Fusion;
using UnityEngine;
using VFX;

namespace RuneSystem.Drawing
{
    public partial class LineTracker
    {
        [SerializeField] private Vector3 tipOffset;

        [Networked] private Vector2 LastPosition { get; set; }

        [Networked] public Rune CurrentRune { get; private set; }

        [Networked] private NetworkedEffect CurrentEffect { get; set; }
    }
}
