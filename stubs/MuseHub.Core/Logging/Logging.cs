// Stand-in for the core downloader library, which cannot be had here: the logging callback.
namespace MuseHub.Core.Logging;

public enum Severity
{
    Debug,
    Information,
    Warning
}

[Flags]
public enum PresentationStyle
{
    None = 0,
    File = 1
}

public static unsafe class Native
{
    public delegate void MuseHubLogging_loggingCallback(void* data, string message, Severity severity, PresentationStyle presentationStyle);

    private sealed record Sink(MuseHubLogging_loggingCallback Callback, nint Data);

    private static volatile Sink? _sink;

    /// <summary>
    /// Sets the callback that receives the library's log lines; null stops logging.
    /// </summary>
    public static void MuseHubLogging_setLoggingCallback(MuseHubLogging_loggingCallback? callback, void* data)
        => _sink = callback is null ? null : new Sink(callback, (nint)data);

    internal static void Write(Severity severity, string message)
    {
        var sink = _sink;
        if (sink is null)
        {
            return;
        }

        try
        {
            sink.Callback((void*)sink.Data, message, severity, PresentationStyle.File);
        }
        catch (Exception)
        {
            // A failing log sink must not break the caller.
        }
    }
}

internal static class Log
{
    public static void Debug(string message) => Native.Write(Severity.Debug, message);
    public static void Info(string message) => Native.Write(Severity.Information, message);
    public static void Warn(string message) => Native.Write(Severity.Warning, message);
}
