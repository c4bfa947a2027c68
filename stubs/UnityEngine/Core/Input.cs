// Stand-in for Unity's UnityEngine.Input, Touch, TouchPhase and KeyCode. The values come from the host
// (EngineHost.SetKey, SetTouches, and PointerInput's finger, which Input reports as touch 0 while it is down).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_PressedSinceFrame = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_DownThisFrame = new HashSet<KeyCode>();
        private static Touch[] s_PendingTouches = new Touch[0];
        private static Touch[] s_Touches = new Touch[0];
        private static bool s_FingerDown;

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key) || s_DownThisFrame.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return s_DownThisFrame.Contains(key); }

        public static int touchCount { get { return s_Touches.Length; } }

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

        public static Touch GetTouch(int index) { return s_Touches[index]; }

        // ---- fed by the host ----

        internal static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (s_Held.Add(key)) s_PressedSinceFrame.Add(key);
            }
            else
            {
                s_Held.Remove(key);
            }
        }

        internal static void SetTouches(Touch[] touches) { s_PendingTouches = touches ?? new Touch[0]; }

        // The host's finger (PointerInput): the touch is seen at once (by the events it brings, as Unity's input
        // module sends them in the frame of the touch) and in the next frame; a held finger is then stationary.
        // A move before the next frame adds to its delta, and a press not yet seen in a frame stays Began.
        internal static void SetFinger(Vector2 position, Vector2 delta, TouchPhase phase)
        {
            s_FingerDown = phase != TouchPhase.Ended;
            s_Touches = new[] { new Touch { position = position, deltaPosition = delta, phase = phase } };
            Touch pending = s_PendingTouches.Length == 1 ? s_PendingTouches[0] : new Touch { phase = phase };
            if (phase == TouchPhase.Moved && pending.phase != TouchPhase.Stationary) delta += pending.deltaPosition;
            if (phase == TouchPhase.Moved && pending.phase == TouchPhase.Began) phase = TouchPhase.Began;
            s_PendingTouches = new[] { new Touch { position = position, deltaPosition = delta, phase = phase } };
        }

        internal static void BeginFrame()
        {
            s_DownThisFrame.Clear();
            s_DownThisFrame.UnionWith(s_PressedSinceFrame);
            s_PressedSinceFrame.Clear();
            s_Touches = s_PendingTouches;
            s_PendingTouches = new Touch[0];
            if (s_FingerDown && s_Touches.Length == 1)
                s_PendingTouches = new[] { new Touch { position = s_Touches[0].position, phase = TouchPhase.Stationary } };
        }

        internal static void EndFrame()
        {
            s_DownThisFrame.Clear();
            s_Touches = new Touch[0];
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_PressedSinceFrame.Clear();
            s_DownThisFrame.Clear();
            s_PendingTouches = new Touch[0];
            s_Touches = new Touch[0];
            s_FingerDown = false;
        }
    }
}
