/*
 * Keeps the handler's NetworkInputData in a plain field that is not networked.
 */
using Network;

namespace Xr
{
    public partial class PlayerInputHandler
    {
        private NetworkInputData _networkInputData;
    }
}
