// Stand-in for the Unity engine: Debug, the log, written to standard output and handed to
// Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        /// <summary>
        /// Always false in this stub; Unity answers true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return false; }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message, "");
        }

        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message, "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
        }

        /// <summary>
        /// These overloads draw nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.Out.WriteLine(prefix + text);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
            {
                Console.Out.WriteLine(stackTrace);
            }
            Application.Report(text, stackTrace ?? "", type);
        }
    }
}
