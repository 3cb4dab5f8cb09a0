/*
 * Builds an NLog configuration that sends Info through Fatal events to both the console and a
 * current.txt file under the given directory, which it creates first.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Dorbeza.Client.Linux;

public static class LogConfig
{
    public static LoggingConfiguration GetConfig(string basePath)
    {
        // Make sure base path is created
        Directory.CreateDirectory(basePath);

        // Create the config
        var config = new LoggingConfiguration();

        // Setup the file target
        var fileTarget = new FileTarget("logFile")
        {
            FileName = Path.Combine(basePath, "current.txt"),
            ArchiveEvery = FileArchivePeriod.Day,
            MaxArchiveDays = 7
        };
        // Debug and Trace events fall below this range, so neither target receives them.
        config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);
        config.AddRule(LogLevel.Info, LogLevel.Fatal, new ConsoleTarget("logConsole"));

        return config;
    }
}
