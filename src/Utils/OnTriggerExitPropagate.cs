/*
 * Relays trigger-exit events to the closest IOnChildTriggerExit on itself or a parent, if any.
 */
using UnityEngine;

namespace Utils
{
    public class OnTriggerExitPropagate : MonoBehaviour
    {
         private void OnTriggerExit(Collider other)
        {
            transform.GetComponentInParent<IOnChildTriggerExit>()?.OnChildTriggerExit(other);
        }
    }
}
