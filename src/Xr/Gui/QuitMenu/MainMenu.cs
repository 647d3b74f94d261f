/*
 * Gives UI events one action to quit the application and one to open a given URL.
 */
using UnityEngine;

namespace Xr.Gui.QuitMenu
{
    public class MainMenu : MonoBehaviour
    {
        public void QuitApplication()
        {
            Debug.Log("Quit Game");
            Application.Quit();
        }

        public void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }
    }
}
