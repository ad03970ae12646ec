// Stand-in for UnityEngine.Debug (not the Unity engine): writes to the console and to the log callbacks.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        // there is no in-game console here; the log goes to standard output
        public static bool developerConsoleVisible { get; set; }

        public static void Log(object message) { Write(LogType.Log, message, null); }
        public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, message, null); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace); }

        static void Write(LogType type, object message, string stack)
        {
            string text = message == null ? "Null" : message.ToString();
            string line = type == LogType.Log ? text : type + ": " + text;
            if (type == LogType.Exception && !string.IsNullOrEmpty(stack)) line += "\n" + stack;
            Console.Out.WriteLine(line);
            Application.OnLog(text, stack ?? string.Empty, type);
        }
    }
}
