/*
 * Teleport's networked, private last hit position and old character position.
 */
using Fusion;
using UnityEngine;

namespace User.Movement
{
    public partial class Teleport
    {
        [Networked] private Vector3 LastHitPosition { get; set; }

        [Networked] private Vector3 OldCharacterPosition { get; set; }
    }
}
