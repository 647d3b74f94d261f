#if !SERVER_BUILD
using UnityEngine;

namespace Utils
{
    public static class ObjectUtils
    {
        /// <summary>
        /// Safely destroy the object, calling IBeforeDespawn on all components attached to its children
        /// </summary>
        public static void SafeDestroy(GameObject obj)
        {
            var abilityComponents = obj.GetComponentsInChildren<Spells.IBeforeDespawn>();
        
            foreach (var ability in abilityComponents)
            {
                ability.OnBeforeDespawn();
            }
        
            Object.Destroy(obj);
        }
    }
}
#endif
