// Stand-in for Unity's UnityEngine.Application and Debug: settings are kept, URLs and logs are printed.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine("Debug.Log: " + message);
    }
}
