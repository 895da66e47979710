// Replacement of BepInEx's logging: a named log source whose lines print to standard output.
namespace BepInEx.Logging
{
    public enum LogLevel
    {
        Error,
        Warning,
        Info
    }

    public partial class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            // Writes straight to standard output, whereas BepInEx passes each entry to its
            // registered log listeners.
            System.Console.Out.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        }

        public void LogInfo(object data) => Log(LogLevel.Info, data);

        public void LogWarning(object data) => Log(LogLevel.Warning, data);

        public void LogError(object data) => Log(LogLevel.Error, data);
    }
}
