// Replacement for Jotunn's extension methods; src/ only imports the namespace.
using UnityEngine;

namespace Jotunn.Extensions
{
    public static partial class GameObjectExtensions
    {
        /// <summary>
        /// Returns the component of type T on the object, adding one when there is none.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            return component != null ? component : gameObject.AddComponent<T>();
        }
    }
}
