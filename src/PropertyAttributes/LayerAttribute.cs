using UnityEngine;

namespace PropertyAttributes
{
    /// <summary>
    /// Marks an int field as a layer index.
    /// </summary>
    public class LayerAttribute : PropertyAttribute
    {
    }
}
