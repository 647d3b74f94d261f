using Fusion;

namespace Network
{
    /// <summary>
    /// One tick's input: the head pose and both controllers.
    /// </summary>
    public struct NetworkInputData : INetworkInput
    {
        public NetworkController Head;
        public NetworkController LeftController;
        public NetworkController RightController;
    }
}
