#if !SERVER_BUILD
using UnityEngine;

namespace VFX
{
    public partial class BorderInstanceHandler
    {
        private Vector3 _position;
    }
}
#endif
