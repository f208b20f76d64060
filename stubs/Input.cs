// Stand-in for Unity's UnityEngine.Input, Time and KeyCode: the host sets this frame's keys and delta time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        // Host hooks: the keys pressed this frame.
        public static void SetKeysDown(params KeyCode[] keys) { keysDown.Clear(); keysDown.UnionWith(keys); }
        public static void ClearKeys() => keysDown.Clear();
    }

    public static class Time
    {
        // Set by the host each frame.
        public static float deltaTime { get; set; } = 1f / 60f;
    }
}
