// Stand-in for UnityEngine.Input (the old input manager), KeyCode, Touch and TouchPhase: there is
// no keyboard, mouse or screen, so the host feeds the state through the Set* methods. Keys and
// mouse buttons stay held until released; their Down/Up flags, the typed text (inputString),
// the scroll and the touches last one frame: they are cleared after LateUpdate of the frame in
// which the game could first read them. "Mouse X"/"Mouse Y" are the mouse movement since the
// previous frame (times 0.1, Unity's default sensitivity) unless the host sets them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly bool[] s_MouseHeld = new bool[7];
        static readonly bool[] s_MouseDown = new bool[7];
        static readonly bool[] s_MouseUp = new bool[7];
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>(StringComparer.Ordinal);
        static readonly List<Touch> s_Touches = new List<Touch>();
        static Vector3 s_MousePosition;
        static Vector3 s_PreviousMousePosition;
        static float s_Scroll;
        static string s_InputString = string.Empty;
        static string s_CompositionString = string.Empty;
        // Set* calls made outside a frame wait for the next frame before they may be cleared.
        static int s_FedFrame = -1;

        static Input()
        {
            EngineLoop.PostLateUpdate += EndFrame;
            EngineLoop.Resetting += ResetState;
        }

        // ---- what the game reads -------------------------------------------------------------

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetMouseButton(int button) => ValidButton(button) && s_MouseHeld[button];

        public static bool GetMouseButtonDown(int button) => ValidButton(button) && s_MouseDown[button];

        public static bool GetMouseButtonUp(int button) => ValidButton(button) && s_MouseUp[button];

        // In pixels, (0,0) at the bottom left of the screen; z is 0.
        public static Vector3 mousePosition => s_MousePosition;

        public static bool mousePresent { get; private set; } = true;

        // Smoothing is not modelled: GetAxis reads the same value as the raw axis would.
        public static float GetAxis(string axisName)
        {
            if (axisName != null && s_Axes.TryGetValue(axisName, out float v)) return v;
            switch (axisName)
            {
                case "Mouse X": return (s_MousePosition.x - s_PreviousMousePosition.x) * 0.1f;
                case "Mouse Y": return (s_MousePosition.y - s_PreviousMousePosition.y) * 0.1f;
                case "Mouse ScrollWheel": return s_Scroll * 0.1f;
                default: return 0f;
            }
        }

        // The characters typed this frame.
        public static string inputString => s_InputString;

        // The text an input method editor is composing (the host sets it; usually empty).
        public static string compositionString => s_CompositionString;

        public static int touchCount => s_Touches.Count;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Count)
                throw new ArgumentException("Index out of bounds.", nameof(index));
            return s_Touches[index];
        }

        public static bool multiTouchEnabled { get; set; } = true;

        // ---- host-facing ---------------------------------------------------------------------

        // Presses (true) or releases (false) a key; a change raises GetKeyDown / GetKeyUp for a frame.
        public static void SetKey(KeyCode key, bool pressed)
        {
            MarkFed();
            if (pressed)
            {
                if (s_Held.Add(key)) s_Down.Add(key);
            }
            else if (s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        // Presses or releases mouse button 0 (left), 1 (right) or 2 (middle) .. 6.
        public static void SetMouseButton(int button, bool pressed)
        {
            if (!ValidButton(button)) throw new ArgumentOutOfRangeException(nameof(button));
            MarkFed();
            if (pressed && !s_MouseHeld[button]) s_MouseDown[button] = true;
            if (!pressed && s_MouseHeld[button]) s_MouseUp[button] = true;
            s_MouseHeld[button] = pressed;
        }

        // Moves the pointer (pixels, origin at the bottom left).
        public static void SetMousePosition(Vector3 position)
        {
            MarkFed();
            s_MousePosition = new Vector3(position.x, position.y, 0f);
        }

        // The wheel turned by `delta` notches this frame ("Mouse ScrollWheel" reads delta * 0.1).
        public static void SetMouseScroll(float delta)
        {
            MarkFed();
            s_Scroll += delta;
        }

        // Sets an axis ("Horizontal", "Mouse X", ...) to a value held until the host sets it
        // again or clears it.
        public static void SetAxis(string axisName, float value)
        {
            if (axisName == null) throw new ArgumentNullException(nameof(axisName));
            s_Axes[axisName] = value;
        }

        public static void ClearAxis(string axisName)
        {
            if (axisName != null) s_Axes.Remove(axisName);
        }

        // Text typed this frame (appended to what was typed earlier in the same frame).
        public static void SetInputString(string text)
        {
            MarkFed();
            s_InputString += text ?? string.Empty;
        }

        public static void SetCompositionString(string text) => s_CompositionString = text ?? string.Empty;

        public static void SetMousePresent(bool present) => mousePresent = present;

        // The touches of this frame, with their phases; they last one frame, so the host gives
        // them again each frame while the fingers stay down.
        public static void SetTouches(params Touch[] touches)
        {
            MarkFed();
            s_Touches.Clear();
            if (touches != null) s_Touches.AddRange(touches);
        }

        // Releases everything and clears all state (EngineLoop.Reset does this too).
        public static void ResetState()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            Array.Clear(s_MouseHeld, 0, s_MouseHeld.Length);
            Array.Clear(s_MouseDown, 0, s_MouseDown.Length);
            Array.Clear(s_MouseUp, 0, s_MouseUp.Length);
            s_Axes.Clear();
            s_Touches.Clear();
            s_MousePosition = s_PreviousMousePosition = Vector3.zero;
            s_Scroll = 0f;
            s_InputString = string.Empty;
            s_CompositionString = string.Empty;
            s_FedFrame = -1;
            mousePresent = true;
            multiTouchEnabled = true;
        }

        // ---- frame end -----------------------------------------------------------------------

        static bool ValidButton(int button) => button >= 0 && button < s_MouseHeld.Length;

        // Input fed between frames belongs to the next frame; fed inside a frame, to this one.
        static void MarkFed() => s_FedFrame = EngineLoop.IsInFrame ? Time.frameCount : Time.frameCount + 1;

        static void EndFrame()
        {
            if (s_FedFrame > Time.frameCount) return;
            s_Down.Clear();
            s_Up.Clear();
            Array.Clear(s_MouseDown, 0, s_MouseDown.Length);
            Array.Clear(s_MouseUp, 0, s_MouseUp.Length);
            s_Touches.Clear();
            s_Scroll = 0f;
            s_InputString = string.Empty;
            s_PreviousMousePosition = s_MousePosition;
        }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    // One finger on the screen in this frame (the host builds these for Input.SetTouches).
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    // The keys the game reads, with Unity's numbers.
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        KeypadEnter = 271,
        RightControl = 305,
        LeftControl = 306,
        RightCommand = 309,
        LeftCommand = 310,
    }
}
