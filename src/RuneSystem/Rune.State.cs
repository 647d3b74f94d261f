/*
 * Networked rune state: OriginalPositions with a fixed capacity of 256, a separate PositionCount,
 * and the drawing plane.
 */
using Fusion;
using RuneSystem.Drawing;
using UnityEngine;

namespace RuneSystem
{
    public partial class Rune
    {
        [Networked, Capacity(256)] public NetworkArray<Vector2> OriginalPositions { get; }

        [Networked] private int PositionCount { get; set; }

        [Networked] public DrawingPlane DrawingPlane { get; set; }
    }
}
