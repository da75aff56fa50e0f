// Stand-in for the Third Person Controller library's Utility helpers (component lookup by type).
using UnityEngine;

namespace Opsive.ThirdPersonController
{
    public static class Utility
    {
        /// <summary>
        /// The component of type T (a class or an interface) on the GameObject itself, or null.
        /// </summary>
        public static T GetComponentForType<T>(this GameObject gameObject)
        {
            if (gameObject == null) { return default(T); }
            return gameObject.GetComponent<T>();
        }
    }
}
