/*
 * Networked local head position, which can be set only inside Character.
 */
using Fusion;
using UnityEngine;

namespace User
{
    public partial class Character
    {
        [Networked] public Vector3 LocalHeadPosition { get; private set; }
    }
}
