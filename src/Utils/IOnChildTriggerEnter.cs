/*
 * Contract for receiving trigger-enter callbacks along with the Collider that entered.
 */
using UnityEngine;

namespace Utils
{
    public interface IOnChildTriggerEnter
    {
        void OnChildTriggerEnter(Collider other);
    }
}
