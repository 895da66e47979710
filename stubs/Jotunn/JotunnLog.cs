// Log of the Jotunn replacement: prints through the engine stand-in's Debug log.
namespace Jotunn
{
    internal static partial class JotunnLog
    {
        internal static void Info(string message)
        {
            UnityEngine.Debug.Log("[Jotunn] " + message);
        }

        internal static void Warning(string message)
        {
            UnityEngine.Debug.LogWarning("[Jotunn] " + message);
        }

        internal static void Error(string message)
        {
            UnityEngine.Debug.LogError("[Jotunn] " + message);
        }
    }
}
