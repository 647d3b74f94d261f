using System.Linq;
using UnityEngine;
using VFX;

namespace ExtensionMethods
{
    public static class ComponentExtensions
    {
        /// <summary>
        /// The NetworkedEffect on this object with that identifier, or null.
        /// </summary>
        public static T GetComponent<T>(this Component component, string identifier) where T : NetworkedEffect
        {
            return component.GetComponents<T>().FirstOrDefault(effect => effect.Identifier == identifier);
        }
    }
}
