// Stand-in for the parts of Gamelogic Extensions the game uses (the InspectorFlags attribute and the list Shuffle extension), so the game's scripts compile and run outside the engine.
using System.Collections.Generic;
using UnityEngine;

namespace Gamelogic.Extensions
{
    /// <summary>Shows an enum field as a set of flags in the inspector.</summary>
    public class InspectorFlagsAttribute : PropertyAttribute { }
}

namespace Gamelogic.Extensions.Algorithms
{
    public static class ListExtensions
    {
        /// <summary>Puts the list in a random order (Fisher-Yates, with UnityEngine.Random).</summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
