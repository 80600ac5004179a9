// Plain stand-in for UnityEngine.Debug (log lines go to the console).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(Text(message));
        /// <summary>
        /// The context is ignored here; Unity uses it to highlight the object in the editor.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogError(object message) => Console.WriteLine("ERROR: " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);

        static string Text(object message) => message == null ? "Null" : message.ToString();
    }
}
