/*
 * Contract for receiving trigger-exit callbacks along with the Collider that left.
 */
using UnityEngine;

namespace Utils
{
    public interface IOnChildTriggerExit
    {
        void OnChildTriggerExit(Collider other);
    }
}
