/*
 * Casts a 5 m ray along each controller's forward axis against a single GUI layer, draws a line to
 * what it hits, and on an activation press raises OnTriggered with the hit collider. A static list
 * remembers every handler passed to SubscribeOnTriggeredToAllCursors, so cursors active at
 * subscription time get it at once and cursors that start later add it in their Start. IsActive,
 * set from other code such as the quit menu, turns the ray, line and presses off together.
 */
using System.Collections.Generic;
using System.Linq;
using PropertyAttributes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Xr.Gui
{
    public class Cursor : MonoBehaviour
    {
        public delegate void OnTriggerEventHandler(object sender, Collider hitCollider);

        /// <summary>
        /// Shared by all cursors, so a handler registered once reaches every cursor that starts
        /// afterwards.
        /// </summary>
        private static readonly List<OnTriggerEventHandler> _eventHandlers = new();

        [SerializeField] [Layer] private int guiLayer;

        [SerializeField] private InputActionProperty activationInputAction;

        private bool _isCurrentlyHitting;

        private Collider _lastHit;

        private LineRenderer _lineRenderer;

        /// <summary>
        /// Kept so that OnDestroy can remove the same delegate it added.
        /// </summary>
        private System.Action<InputAction.CallbackContext> _onActivationStarted;

        public bool IsActive { get; set; }

        private void Start()
        {
            _lineRenderer = GetComponent<LineRenderer>();
            IsActive = true;

            activationInputAction.action.Enable();
            activationInputAction.action.started += _onActivationStarted = _ =>
            {
                if (!IsActive)
                {
                    return;
                }

                if (_isCurrentlyHitting)
                {
                    // _lastHit comes from the latest Update, so a press raises the event only if
                    // this frame's ray hit something.
                    OnTriggered?.Invoke(this, _lastHit);
                }
            };
            // Handlers of destroyed objects are dropped, so they reach no new cursor.
            _eventHandlers.RemoveAll(eventHandler => eventHandler.Target is Object target && target == null);
            foreach (var eventHandler in _eventHandlers)
            {
                // Removed first: one subscribed before this Start reached this cursor already.
                OnTriggered -= eventHandler;
                OnTriggered += eventHandler;
            }
        }

        private void OnDestroy()
        {
            // The action outlives this cursor, so a destroyed cursor takes no more presses.
            activationInputAction.action.started -= _onActivationStarted;
        }

        private void Update()
        {
            if (!IsActive)
            {
                _isCurrentlyHitting = false;
                _lineRenderer.enabled = false;
                return;
            }

            // Turns the layer index into a one-bit mask; layer 5 gives 32, so only colliders on
            // that layer are hit.
            var mask = 1 << guiLayer;

            if (Physics.Raycast(transform.position, transform.forward, out var hit, 5.0f, mask))
            {
                _lastHit = hit.collider;
                _isCurrentlyHitting = true;
                _lineRenderer.enabled = true;
                _lineRenderer.SetPosition(0, transform.position);
                _lineRenderer.SetPosition(1, hit.point);
            }
            else
            {
                _isCurrentlyHitting = false;
                _lineRenderer.enabled = false;
            }
        }

        public event OnTriggerEventHandler OnTriggered;

        /// <summary>
        /// Subscribes the handler on every active cursor now and stores it for cursors that start
        /// later; the removal in Start keeps a cursor from getting it twice.
        /// </summary>
        public static void SubscribeOnTriggeredToAllCursors(OnTriggerEventHandler eventHandler)
        {
            var activeScene = SceneManager.GetActiveScene();

            var cursorList = activeScene
                .GetRootGameObjects()
                .SelectMany(o => o.GetComponentsInChildren<Cursor>())
                .Where(c => c.gameObject.activeSelf);

            foreach (var cursor in cursorList)
            {
                cursor.OnTriggered += eventHandler;
            }

            _eventHandlers.Add(eventHandler);
        }
    }
}
