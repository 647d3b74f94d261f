/*
 * A position offset set in the Inspector; it is serialized but not networked.
 */
using UnityEngine;

namespace User
{
    public partial class FollowController
    {
        [SerializeField]
        private Vector3 positionOffset;
    }
}
