/*
 * Opens and closes a menu of child objects in front of the head when an input action is pressed,
 * and turns the scene's cursors on with it. Closing turns the cursors off again only if every
 * XrButton in the scene sits under this menu, so cursors stay on while other buttons exist. The
 * yes button quits when the single-player scene is already active and otherwise asks the
 * GameLauncher to go to it.
 */
using System.Linq;
using Core;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Xr.Gui.QuitMenu
{
    public class QuitMenu : MonoBehaviour
    {
        [SerializeField] private InputActionProperty openQuitMenuInputAction;

        [SerializeField] private float menuDistance;

        [SerializeField] private Transform head;

        private Cursor[] _cursors;

        private bool _isMenuOpen;

        private void Start()
        {
            // Captured once, so cursors created after Start are not switched on or off by this
            // menu.
            _cursors = FindObjectsOfType<Cursor>();
            // Runs before the action is hooked up, so the menu starts hidden.
            CloseMenu();

            openQuitMenuInputAction.action.Enable();
            openQuitMenuInputAction.action.started += _ =>
            {
                if (_isMenuOpen)
                {
                    CloseMenu();
                }
                else
                {
                    OpenMenu();
                }
            };
        }

        private void OnDestroy()
        {
            openQuitMenuInputAction.action.Disable();
            openQuitMenuInputAction.action.Dispose();
        }

        public void YesButtonTriggered()
        {
            Debug.Log("YesQuit button triggered.");

            var scenePath = FindObjectOfType<GameLauncher>().SinglePlayerScenePath;
            // Only the part after the last '/' or '\\' is compared with the active scene's name.
            var sceneName = scenePath.Split('/', '\\').Last();
            if (SceneManager.GetActiveScene().name == sceneName)
            {
                Application.Quit();
            }
            else
            {
                FindObjectOfType<GameLauncher>()?.GoToSinglePlayer();
            }
        }

        public void NoButtonTriggered()
        {
            Debug.Log("NoQuit button triggered.");
            CloseMenu();
        }

        private void OpenMenu()
        {
            transform.position = head.position + head.forward * menuDistance;
            // The menu's forward points back along the view, toward the user.
            transform.rotation = Quaternion.LookRotation(-head.forward);

            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(true);
            }

            _isMenuOpen = true;

            foreach (var cursor in _cursors)
            {
                cursor.IsActive = true;
            }
        }

        private void CloseMenu()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }

            _isMenuOpen = false;

            if (IsTheOnlyMenu())
            {
                foreach (var cursor in _cursors)
                {
                    cursor.IsActive = false;
                }
            }
        }

        /// <summary>
        /// True when every XrButton has this transform as a strict ancestor; a button on this
        /// object itself does not count, and with no buttons at all, All returns true.
        /// </summary>
        private bool IsTheOnlyMenu()
        {
            var buttons = FindObjectsOfType<XrButton>();

            var allPartOfTheMenu = buttons.All(button =>
            {
                var parent = button.transform;

                while (parent.parent != null)
                {
                    parent = parent.parent;

                    if (parent == transform)
                    {
                        return true;
                    }
                }

                return false;
            });

            return allPartOfTheMenu;
        }
    }
}
