/*
 * Scales a health bar's X to the player's Health over MaxHealth and tints it from a gradient. With
 * enemyHealth set, it looks for the first Player whose network object has no input authority here,
 * and retries every frame until one exists.
 */
using System.Linq;
using UnityEngine;

namespace Xr.Gui.Indicators
{
    public class Lifebar : MonoBehaviour
    {
        [SerializeField] private User.Player player;

        [SerializeField] private bool enemyHealth;

        [SerializeField] private Transform scaleTarget;

        [SerializeField] private Gradient gradient;

        private float _originalSizeX;
        private bool  _playerNull;

        private Renderer _renderer;

        private void Awake()
        {
            // Without a target set, the bar scales its own transform.
            if (scaleTarget == null)
            {
                scaleTarget = transform;
            }

            _originalSizeX = scaleTarget.localScale.x;
            _renderer = GetComponent<Renderer>();

            if (enemyHealth)
            {
                player = FindObjectsOfType<User.Player>().FirstOrDefault(p => !p.Object.HasInputAuthority);
                _playerNull = player == null;
            }
        }

        private void Update()
        {
            if (_playerNull)
            {
                player = FindObjectsOfType<User.Player>().FirstOrDefault(p => !p.Object.HasInputAuthority);
                _playerNull = player == null;
                // The frame on which the player is found only stores it; drawing starts on the
                // next frame.
                return;
            }

            if (player.Object == null || !player.Object.IsValid)
            {
                return;
            }

            var oldScale = scaleTarget.localScale;

            var fraction = player.Health / player.MaxHealth;
            var newSizeX = _originalSizeX * fraction;

            scaleTarget.localScale = new Vector3(newSizeX, oldScale.y, oldScale.z);

            // Full health samples the gradient at 0 and no health samples it at 1.
            _renderer.material.color = gradient.Evaluate(1f - fraction);
        }
    }
}
