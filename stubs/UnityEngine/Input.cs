// Stand-in for UnityEngine.Input, written for this project; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Space, Escape, Return, Tab, Backspace,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0, Mouse1, Mouse2,
    }

    /// <summary>
    /// Keys and mouse as the host sets them for each frame: a key is down in the frame in which it
    /// becomes held and up in the frame in which it is let go.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _heldLastFrame = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key)
        {
            return _held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return _held.Contains(key) && !_heldLastFrame.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !_held.Contains(key) && _heldLastFrame.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (var key in _held)
                {
                    if (!_heldLastFrame.Contains(key))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The stand-in's own: the host holds or lets go of a key (or Mouse0..2) for the next frames.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held)
            {
                _held.Add(key);
            }
            else
            {
                _held.Remove(key);
            }
        }

        /// <summary>The stand-in's own: lets go of every key and button.</summary>
        public static void ReleaseAll()
        {
            _held.Clear();
        }

        internal static void EndFrame()
        {
            _heldLastFrame.Clear();
            _heldLastFrame.UnionWith(_held);
        }
    }
}
