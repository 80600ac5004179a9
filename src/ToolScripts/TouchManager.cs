/*
 * Turns the left mouse button into a touch lifecycle by comparing this frame's held state with
 * last frame's. Listeners attach to the public Action fields and reach the manager through
 * Instance, which is the last TouchManager to wake.
 */
using System;
using UnityEngine;

namespace ToolScripts
{
    public class TouchInput
    {
        public Vector2 position;
    }

    /// <summary>
    /// Mouse button 0 as one touch: onTouchStarted when pressed, onTouchMoved every frame it is
    /// held, onTouchEnded when released.
    /// </summary>
    public class TouchManager : MonoBehaviour
    {
        public static TouchManager Instance { get; private set; }

        /// <summary>
        /// These are plain delegate fields, not events, so any code can invoke or overwrite them as
        /// well as add handlers.
        /// </summary>
        public Action<TouchInput> onTouchStarted;
        public Action<TouchInput> onTouchMoved;
        public Action<TouchInput> onTouchEnded;

        private bool _wasHeld;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        private void Update()
        {
            var held = Input.GetMouseButton(0);
            var touch = new TouchInput { position = Input.mousePosition };

            // On the press frame, onTouchStarted and then onTouchMoved both fire.
            if (held && !_wasHeld)
                onTouchStarted?.Invoke(touch);
            // An end fires on the first frame that is not held, or when Unity reports a release
            // without a seen hold. A press and release within one frame can therefore end a touch
            // that never started.
            if (held)
                onTouchMoved?.Invoke(touch);
            else if (_wasHeld || Input.GetMouseButtonUp(0))
                onTouchEnded?.Invoke(touch);

            // Stored last so the next frame compares against this one.
            _wasHeld = held;
        }
    }
}
