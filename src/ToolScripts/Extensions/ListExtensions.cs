/*
 * List helpers that use Unity's Random: a random pick, the last element, and an in-place
 * Fisher–Yates shuffle. On an empty list, RandomItem and LastItem both throw.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ToolScripts.Extensions
{
    public static class ListExtensions
    {
        public static T RandomItem<T>(this List<T> list)
        {
            return list[Random.Range(0, list.Count)];
        }
        public static T LastItem<T>(this System.Collections.Generic.List<T> list)
        {
            return list[list.Count - 1];
        }

        /// <summary>
        /// Returns the permutation it applied, where element i now holds the original element at
        /// index shuffles[i]. For example, [a,b,c] shuffled to [c,a,b] returns [2,0,1].
        /// </summary>
        public static List<int> Shuffle<T>(this IList<T> list)
        {
            var shuffles = new List<int>();
            var n = list.Count;
            for (int i = 0; i < list.Count; i++)
            {
                shuffles.Add(i);
            }
            while (n > 1)
            {
                n--;
                // The range includes n, so an element may stay in place, as Fisher–Yates requires.
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
                
                var shuffle = shuffles[n];
                shuffles[n] = shuffles[k];
                shuffles[k] = shuffle;
            }

            return shuffles;
        }
    }
}
