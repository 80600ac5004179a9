/*
 * Vector helpers: a screen-to-canvas mapping for ScreenSpaceCamera canvases, 2D and axis-based
 * rotations, and projection of one vector onto another.
 */
using UnityEngine;

namespace ToolScripts.Extensions
{
    public static class ConversionExtensions
    {
        /// <summary>
        /// Maps pixels to canvas units measured from the canvas centre. For example, x = 810 on a
        /// 1080-wide screen is 0.75 of the way across, which gives 250 on a canvas 1000 units wide.
        /// Other render modes log an error and return zero.
        /// </summary>
        public static Vector2 ScreenToCanvasPosition(this Vector2 screenPosition, Canvas canvas)
        {
            if (canvas.renderMode != RenderMode.ScreenSpaceCamera)
            {
                Debug.LogError(
                    "RenderMode should be ScreenSpaceCamera. Other render modes not supported yet!");
                return Vector2.zero;
            }

            var screenSize = new Vector2(Screen.width, Screen.height);
            var screenPercent = new Vector2(screenPosition.x / screenSize.x,
                screenPosition.y / screenSize.y);

            var canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
            return new Vector2(canvasSize.x * (screenPercent.x - 0.5f), canvasSize.y * (screenPercent.y - 0.5f));
        }

        public static Vector2 Rotate(this Vector2 v, float degrees)
        {
            float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
            float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

            float tx = v.x;
            float ty = v.y;
            // The standard 2D rotation matrix, so positive degrees turn the vector
            // counterclockwise.
            return new Vector2(cos * tx - sin * ty, sin * tx + cos * ty);
        }

        public static Vector3 Rotate(this Vector3 v, float degrees, Vector3 axis)
        {
            return Quaternion.AngleAxis(degrees, axis) * v;
        }

        public static Vector3 ProjectedVector(this Vector3 A, Vector3 B)
        {
            // Projects A onto B. A zero-length B divides by zero.
            return Vector3.Dot(B, A) * B / B.sqrMagnitude;
        }
    }
}
