// Stand-in for the Unity engine's device and player services: Application, Screen, SystemInfo,
// PlayerPrefs (kept in memory) and Input. What a real device would report is set by the host here
// (platform, network, data folders, system language, held mouse button, touches, keys).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsEditor, LinuxPlayer, Android, IPhonePlayer }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English }

    public enum KeyCode { None, Escape }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static string persistentDataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "persistent");

        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.Chinese;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;

        public static int height { get; set; } = 1080;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Convert.ToHexString(
            MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, int> prefs = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return prefs.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { prefs[key] = value; }

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }

        public static void DeleteAll() { prefs.Clear(); }
    }

    public static class Input
    {
        private static HashSet<int> heldButtons = new HashSet<int>();
        private static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static int touchCount { get; private set; }

        public static bool GetMouseButton(int button) { return heldButtons.Contains(button); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>Host call: holds or releases a mouse button.</summary>
        public static void SetMouseButton(int button, bool held)
        {
            if (held) heldButtons.Add(button);
            else heldButtons.Remove(button);
        }

        /// <summary>Host call: the number of fingers on the screen.</summary>
        public static void SetTouchCount(int count) { touchCount = count; }

        /// <summary>Host call: the key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) { pressed.Add(key); }

        internal static void BeginFrame()
        {
            down = pressed;
            pressed = new HashSet<KeyCode>();
        }

        internal static void EndFrame() { down.Clear(); }

        internal static void Clear()
        {
            heldButtons.Clear();
            pressed.Clear();
            down.Clear();
            touchCount = 0;
        }
    }
}
