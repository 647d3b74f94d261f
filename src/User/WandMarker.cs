/*
 * Empty marker component; Player finds wand renderers by looking for it.
 */
namespace User
{
    public class WandMarker : UnityEngine.MonoBehaviour
    {
    }
}
