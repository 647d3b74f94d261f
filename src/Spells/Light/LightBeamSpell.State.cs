/*
 * Holds the light beam's scale as a networked Vector3.
 */
using Fusion;
using UnityEngine;

namespace Spells.Light
{
    public partial class LightBeamSpell
    {
        [Networked] private Vector3 Scale { get; set; }
    }
}
