/*
 * Relays this object's trigger-enter events to the closest IOnChildTriggerEnter on itself or a
 * parent.
 */
using UnityEngine;

namespace Utils
{
    public class OnTriggerEnterPropagate : MonoBehaviour
    {
        private void OnTriggerEnter(Collider other)
        {
            transform.GetComponentInParent<IOnChildTriggerEnter>()?.OnChildTriggerEnter(other);
        }
    }
}
