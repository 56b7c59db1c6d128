// Stand-in for UnityEngine.Debug and Application, written for this project; not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert and Warning, so the numbers behind Log and Exception differ
    /// from Unity's.
    /// </summary>
    public enum LogType
    {
        Error,
        Log,
        Exception,
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Log(message?.ToString(), LogType.Log);
        }

        public static void LogError(object message)
        {
            Application.Log(message?.ToString(), LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Application.Log(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>The stand-in's own: set by Quit; the host stops running frames.</summary>
        public static bool QuitRequested { get; set; }

        public static void Quit()
        {
            QuitRequested = true;
        }

        internal static void Log(string message, LogType type, string stackTrace = "")
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            logMessageReceived?.Invoke(message, stackTrace ?? "", type);
        }
    }
}
