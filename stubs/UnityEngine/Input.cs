// Stand-in for UnityEngine.Input: touches, mouse and keys, set by the host (no device here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Mouse0 = 323 }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressQueue = new HashSet<KeyCode>(), releaseQueue = new HashSet<KeyCode>();
        static Touch? touch;
        static bool touchQueued, releaseQueued;
        static Vector2 touchPos;

        public static Vector3 mousePosition { get { return touchPos; } }
        /// <summary>
        /// There is at least none and at most one touch here. Its deltaPosition stays zero and its
        /// phase never becomes Moved, unlike Unity, which reports every finger and its movement.
        /// </summary>
        public static Touch[] touches { get { return touch.HasValue ? new[] { touch.Value } : new Touch[0]; } }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKey(string name) { return held.Contains(Parse(name)); }
        public static bool GetKeyDown(string name) { return down.Contains(Parse(name)); }
        public static bool GetKeyUp(string name) { return up.Contains(Parse(name)); }
        /// <summary>
        /// An unknown key name gives an out-of-range KeyCode, so the key checks return false. Unity
        /// throws an ArgumentException for a key name it does not know.
        /// </summary>
        static KeyCode Parse(string name) { KeyCode k; return Enum.TryParse(name, true, out k) || Enum.TryParse(name + "Arrow", true, out k) ? k : name.Length == 1 ? (KeyCode)char.ToLowerInvariant(name[0]) : (KeyCode)(-1); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        // ---- host API (not Unity's): input takes effect from the next frame ----
        public static void PressKey(KeyCode key) { pressQueue.Add(key); }
        public static void ReleaseKey(KeyCode key) { releaseQueue.Add(key); }
        public static void BeginTouch(Vector2 position) { touchPos = position; touchQueued = true; PressKey(KeyCode.Mouse0); }
        public static void EndTouch() { releaseQueued = true; ReleaseKey(KeyCode.Mouse0); }

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in pressQueue) if (held.Add(k)) down.Add(k);
            foreach (var k in releaseQueue) if (held.Remove(k)) up.Add(k);
            pressQueue.Clear(); releaseQueue.Clear();
            if (touch.HasValue && (touch.Value.phase == TouchPhase.Ended || touch.Value.phase == TouchPhase.Canceled)) touch = null;
            if (touchQueued) { touch = new Touch { position = touchPos, phase = TouchPhase.Began }; touchQueued = false; }
            else if (releaseQueued && touch.HasValue) { touch = new Touch { position = touchPos, phase = TouchPhase.Ended }; releaseQueued = false; }
            else if (touch.HasValue) touch = new Touch { position = touchPos, phase = TouchPhase.Stationary };
        }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); pressQueue.Clear(); releaseQueue.Clear(); touch = null; touchQueued = releaseQueued = false; }
    }
}
