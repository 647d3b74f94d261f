using System;
using System.Collections.Generic;
using System.Linq;
using Fusion;

namespace Network
{
    /// <summary>
    /// Keeps the last samples of the buttons; a button counts as set when most of them have it.
    /// </summary>
    public class NetworkButtonsBuffer<T> where T : unmanaged, Enum
    {
        private readonly Queue<NetworkButtons> _samples = new Queue<NetworkButtons>();
        private readonly int _size;

        public NetworkButtonsBuffer(int size)
        {
            _size = size;
        }

        public void AddNetworkButtons(NetworkButtons buttons)
        {
            _samples.Enqueue(buttons);
            if (_samples.Count > _size)
            {
                _samples.Dequeue();
            }
        }

        public NetworkButtons MajorityButtons()
        {
            var majority = new NetworkButtons();
            foreach (T button in Enum.GetValues(typeof(T)))
            {
                majority.Set(button, _samples.Count(sample => sample.IsSet(button)) * 2 > _samples.Count);
            }

            return majority;
        }
    }
}
