// Stand-in for the Unity engine (UnityEngine): Input (keys, mouse buttons and mouse position fed by the Player through EngineHost).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Reports keys, mouse buttons and pointer movement that are fed in from outside, and
    /// EngineLoop's frame count decides which frame a key went down or up.
    /// </summary>
    public enum KeyCode
    {
        Escape = 27,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        Q = 113,
        S = 115,
        W = 119,
        Y = 121,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        LeftShift = 304,
        LeftAlt = 308
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        private static readonly Dictionary<KeyCode, int> keyDownFrame = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> keyUpFrame = new Dictionary<KeyCode, int>();
        private static readonly bool[] heldButtons = new bool[3];
        private static Vector3 lastFrameMousePosition;

        public static Vector3 mousePosition { get; internal set; }

        // The Player has no scroll wheel.
        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static bool GetKey(KeyCode key)
        {
            return heldKeys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keyDownFrame.TryGetValue(key, out int frame) && frame == EngineLoop.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return keyUpFrame.TryGetValue(key, out int frame) && frame == EngineLoop.frameCount;
        }

        public static bool GetMouseButton(int button)
        {
            return heldButtons[button];
        }

        // The mouse axes are the pointer's movement since the last frame, at Unity's default sensitivity of 0.1.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X":
                    return (mousePosition.x - lastFrameMousePosition.x) * 0.1f;
                case "Mouse Y":
                    return (mousePosition.y - lastFrameMousePosition.y) * 0.1f;
                default:
                    // Only the two mouse axes exist, so names such as "Horizontal" throw here,
                    // unlike Unity, whose default axes answer them.
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down && heldKeys.Add(key))
            {
                keyDownFrame[key] = EngineLoop.frameCount;
            }
            else if (!down && heldKeys.Remove(key))
            {
                keyUpFrame[key] = EngineLoop.frameCount;
            }
        }

        internal static void SetMouseButton(int button, bool down)
        {
            heldButtons[button] = down;
        }

        internal static void EndFrame()
        {
            lastFrameMousePosition = mousePosition;
        }

        internal static void Reset()
        {
            heldKeys.Clear();
            keyDownFrame.Clear();
            keyUpFrame.Clear();
            Array.Clear(heldButtons, 0, heldButtons.Length);
            mousePosition = Vector3.zero;
            lastFrameMousePosition = Vector3.zero;
        }
    }
}
