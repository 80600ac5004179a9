/*
 * Float comparisons with an Epsilon margin. Mathf.Epsilon is the smallest positive float, so
 * EqualTo is almost exact equality, and LessThan also returns true when the values are equal.
 */
using UnityEngine;

namespace ToolScripts.Extensions
{
    public static class FloatExtensions
    {
        public static bool EqualTo(this float a, float b)
        {
            return Mathf.Abs(a - b) < Mathf.Epsilon;
        }

        public static bool GreaterThan(this float a, float b)
        {
            return a - b > Mathf.Epsilon;
        }

        public static bool LessThan(this float a, float b)
        {
            return a - b < Mathf.Epsilon;
        }
    }
}
