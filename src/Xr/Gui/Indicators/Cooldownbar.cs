/*
 * Shrinks a bar along X as the CooldownManager's remaining time falls, and hides it when no
 * cooldown is running.
 */
using UnityEngine;

namespace Xr.Gui.Indicators
{
    public class Cooldownbar : MonoBehaviour
    {
        [SerializeField] private User.CooldownManager cooldownManager;

        private float _originalSizeX;
        private Renderer _renderer;

        private void Awake()
        {
            _originalSizeX = transform.localScale.x;
            _renderer = GetComponent<Renderer>();
        }

        private void Update()
        {
            // Networked values are read only once the network object is valid.
            if (cooldownManager.Object == null || !cooldownManager.Object.IsValid)
            {
                return;
            }

            var oldScale = transform.localScale;

            var cooldown = cooldownManager.CooldownTime;
            var remaining = cooldownManager.RemainingTime;

            // A zero cooldown would divide by zero below, and time left at or under float.Epsilon
            // counts as no cooldown.
            if (cooldown == 0f || remaining <= float.Epsilon)
            {
                _renderer.enabled = false;
                return;
            }

            _renderer.enabled = true;

            // With an original width of 0.4, a cooldown of 2 s and 0.5 s left, the width becomes
            // 0.1.
            var newSizeX = _originalSizeX * (remaining / cooldown);

            transform.localScale = new Vector3(newSizeX, oldScale.y, oldScale.z);
        }
    }
}
