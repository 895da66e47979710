// Stand-in for the engine's Debug: log lines print to standard output; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        public static bool isDebugBuild
        {
            get { return true; }
        }

        private static void Write(string level, object message)
        {
            System.Console.Out.WriteLine("[" + level + ": Unity Log] " + (message == null ? "Null" : message.ToString()));
            System.Console.Out.Flush();
        }

        public static void Log(object message)
        {
            Write("Info   ", message);
        }

        public static void Log(object message, Object context)
        {
            Write("Info   ", message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("Info   ", string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("Warning", message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning", string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write("Error  ", message);
        }

        public static void LogError(object message, Object context)
        {
            Write("Error  ", message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error  ", string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write("Error  ", exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write("Error  ", exception);
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write("Error  ", "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write("Error  ", "Assertion failed: " + message);
            }
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true)
        {
        }

        public static void Break()
        {
        }
    }
}
