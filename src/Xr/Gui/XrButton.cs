/*
 * Turns a cursor press on this object's collider into its UnityEvent. Every button hears every
 * cursor press, so the collider match picks out the one that was hit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Xr.Gui
{
    public class XrButton : MonoBehaviour
    {
        [SerializeField] private UnityEvent onClickFunction;

        private Collider _collider;

        private void Start()
        {
            _collider = GetComponent<Collider>();
            // Registers through the static list, so cursors that start after this button also
            // reach it.
            Cursor.SubscribeOnTriggeredToAllCursors(OnTriggered);
        }

        private void OnTriggered(object sender, Collider hitCollider)
        {
            if (hitCollider == _collider)
            {
                onClickFunction.Invoke();
            }
        }
    }
}
