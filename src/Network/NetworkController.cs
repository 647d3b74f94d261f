using Fusion;
using UnityEngine;

namespace Network
{
    /// <summary>
    /// One controller's state: its pose, its stick and its buttons.
    /// </summary>
    public struct NetworkController
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector2 Primary2DAxis;
        public NetworkButtons Buttons;
    }
}
