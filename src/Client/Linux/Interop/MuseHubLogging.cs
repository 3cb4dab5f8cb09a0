/*
 * Forwards log messages from the native MuseHub core into an ILogger by registering a managed
 * callback with the native library. Init registers the callback once, and Shutdown unregisters it
 * natively and then drops the delegate.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using static MuseHub.Core.Logging.Native;

namespace Dorbeza.Client.Linux.Interop;

public class MuseHubLogging
{
    /// <summary>
    /// Holding the delegate in a field keeps the garbage collector from reclaiming it while native
    /// code still points to it.
    /// </summary>
    private MuseHubLogging_loggingCallback? _loggingCallback;
    private readonly ILogger<MuseHubLogging> _logger;

    private unsafe void LoggingCallbackHandler(void* data, string message, MuseHub.Core.Logging.Severity severity, MuseHub.Core.Logging.PresentationStyle presentation_style)
    {
        // Only messages flagged for file presentation are logged; the rest are dropped.
        if (presentation_style.HasFlag(MuseHub.Core.Logging.PresentationStyle.File))
        {
            // Debug, Information and Warning map directly, and any other severity throws inside
            // the callback.
            _logger.Log(severity switch
            {
                MuseHub.Core.Logging.Severity.Debug => LogLevel.Debug,
                MuseHub.Core.Logging.Severity.Information => LogLevel.Information,
                MuseHub.Core.Logging.Severity.Warning => LogLevel.Warning,
                _ => throw new Exception("Unknown severity!")
            }, "{Message}", message);
        }
    }

    public MuseHubLogging(ILogger<MuseHubLogging> logger)
    {
        _logger = logger;
    }

    public unsafe void Init()
    {
        // A repeated Init is a no-op while a callback is registered; after Shutdown, Init can
        // register again.
        if (_loggingCallback is not null)
        {
            return;
        }

        _logger.LogDebug("MuseHubLogging Initialize");
        _loggingCallback = LoggingCallbackHandler;
        MuseHubLogging_setLoggingCallback(_loggingCallback, null);
    }

    public unsafe void Shutdown()
    {
        _logger.LogDebug("MuseHubLogging Shutdown");
        // Unregistering before clearing the field keeps native code from calling a delegate that
        // is no longer referenced.
        MuseHubLogging_setLoggingCallback(null, null);
        _loggingCallback = null;
    }
}
