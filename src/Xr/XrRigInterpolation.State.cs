/*
 * A private correction vector for the rig, kept outside networked state.
 */
using UnityEngine;

namespace Xr
{
    public partial class XrRigInterpolation
    {
        private Vector3 _correctionVector;
    }
}
