// Stand-in for the engine's Debug: log lines print to standard output; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public static partial class Debug
    {
        private static void Write(string level, object message)
        {
            System.Console.Out.WriteLine("[" + level + ": Unity Log] " + (message == null ? "Null" : message.ToString()));
            System.Console.Out.Flush();
        }

        public static void Log(object message)
        {
            Write("Info   ", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning", message);
        }

        public static void LogError(object message)
        {
            Write("Error  ", message);
        }

        public static void LogException(Exception exception)
        {
            // Logged as Error here; Unity gives exceptions their own Exception log type.
            Write("Error  ", exception);
        }
    }
}
