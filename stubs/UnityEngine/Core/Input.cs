// Stand-in for Unity's Input, KeyCode and Touch, driven by the host through StandIn.HostInput.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Touch[] touchList = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => touchList.Length;
        public static Touch GetTouch(int index) => touchList[index];

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis name that was never set gives 0 in this stub, unlike Unity, which throws an
        /// ArgumentException for an axis that is not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;

        // Immediate pointer state for the synchronous pointer events (the press or release counts for this frame).
        internal static void SetMouse(Vector2 position, int button, bool isDown)
        {
            axes["Mouse X"] = (position.x - mousePosition.x) * 0.1f;
            axes["Mouse Y"] = (position.y - mousePosition.y) * 0.1f;
            mousePosition = position;
            KeyCode key = KeyCode.Mouse0 + button;
            if (isDown != held.Contains(key))
            {
                (isDown ? down : up).Add(key);
                if (isDown)
                {
                    held.Add(key);
                }
                else
                {
                    held.Remove(key);
                }
            }
        }
    }
}

namespace StandIn
{
    // The host's input: events are queued and applied at the start of the next frame; a key or button
    // changing twice before a frame changes once per frame, so Down and Up each last one frame.
    public static class HostInput
    {
        static readonly List<(KeyCode key, bool down, Vector2? pos)> queue = new List<(KeyCode, bool, Vector2?)>();
        static Vector2 lastMouse;

        public static void SetMousePosition(Vector2 position) => queue.Add((KeyCode.None, false, position));
        public static void SetMouseNow(Vector2 position, int button, bool down) => Input.SetMouse(position, button, down);
        public static void MouseButton(int button, bool down) => queue.Add((KeyCode.Mouse0 + button, down, null));
        public static void Key(KeyCode key, bool down) => queue.Add((key, down, null));
        public static void SetTouches(params Touch[] touches) => Input.touchList = touches ?? new Touch[0];

        internal static void BeginFrame()
        {
            var changed = new HashSet<KeyCode>();
            int i = 0;
            for (; i < queue.Count; i++)
            {
                var (key, isDown, pos) = queue[i];
                if (pos.HasValue)
                {
                    Input.mousePosition = pos.Value;
                    continue;
                }
                if (changed.Contains(key))
                {
                    break;
                }
                if (isDown != Input.held.Contains(key))
                {
                    changed.Add(key);
                    (isDown ? Input.down : Input.up).Add(key);
                    if (isDown)
                    {
                        Input.held.Add(key);
                    }
                    else
                    {
                        Input.held.Remove(key);
                    }
                }
            }
            queue.RemoveRange(0, i);
            Vector2 m = Input.mousePosition;
            Input.axes["Mouse X"] = (m.x - lastMouse.x) * 0.1f;
            Input.axes["Mouse Y"] = (m.y - lastMouse.y) * 0.1f;
            Input.axes["Mouse ScrollWheel"] = 0f;
            lastMouse = m;
        }

        internal static void EndFrame()
        {
            Input.down.Clear();
            Input.up.Clear();
        }
    }
}
