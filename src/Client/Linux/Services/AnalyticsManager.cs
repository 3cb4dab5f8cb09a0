/*
 * Turns analytic events into server event records and sends them in batches. TrackEvent runs under
 * a lock: it stamps each event with client time, session, system, language, OS, version and
 * experiment data, keeps the current and previous page, and writes the record to an unbounded
 * channel. A background loop started by the constructor reads the channel and groups records into
 * batches of up to ten, or whatever arrived within one second. Each batch is sent as one mutation
 * through the GraphQL client. Events raised by Core flow into the same TrackEvent path.
 */
namespace Dorbeza.Client.Linux.Services;

using Interop;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Models;
using MuseHub.Core;
using MuseHub.Core.Analytics;
using Dorbeza.Generated.Cosmos;
using Dorbeza.Services;
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

public class AnalyticsManager
{
    /// <summary>
    /// Resolved from the app's service container when the type is first used, so AnalyticsManager
    /// must be registered there before anything touches Instance.
    /// </summary>
    public static AnalyticsManager Instance { get; } = CoreApp.Instance.Services.GetRequiredService<AnalyticsManager>();

    public DateTime? LaunchTime { get; private set; }
    public DateTime? ForegroundTime { get; private set; }
    public Analytics Core { get; }
    private readonly Lock _trackEventLock = new();
    private readonly Dorbeza.Services.GraphQLClient _cosmosApi;
    private readonly ILogger<AnalyticsManager> _logger;
    private readonly SettingsService _settingsService;
    private readonly Channel<NativeAppEventInput> _eventChannel;
    /// <summary>
    /// A batch is sent once this window, counted from the start of the batch, has passed or
    /// BatchCount records are collected, whichever comes first.
    /// </summary>
    private readonly TimeSpan BatchTime = TimeSpan.FromSeconds(1);
    private readonly int BatchCount = 10;
    private Page? _currentPage;
    private Page? _previousPage;

    public AnalyticsManager(Dorbeza.Services.GraphQLClient cosmosApi, ILogger<AnalyticsManager> logger, SettingsService settingsService)
    {
        _cosmosApi = cosmosApi;
        _logger = logger;
        _settingsService = settingsService;
        // Core hands back raw event data, which is wrapped in an AnalyticEvent and sent through
        // the same TrackEvent path as direct calls.
        Core = new Analytics(eventData => TrackEvent(new AnalyticEvent(eventData)));
        _eventChannel = Channel.CreateUnbounded<NativeAppEventInput>();
        // Starts the single consumer loop on the thread pool without waiting for it, so records
        // written by TrackEvent are drained from here on.
        _ = Task.Run(async () => await ProcessBatchedEventsAsync());
    }

    public void TrackEvent(in AnalyticEvent analyticsEvent)
    {
        // The lock keeps the previous and current page pair and the channel writes consistent when
        // several threads track events at once.
        lock (_trackEventLock)
        {
            var unifiedId = Core.GetUnifiedId();
            var sessionId = Core.GetSessionId();
            var sessionCount = Core.GetSessionCount();

            _logger.LogDebug("Analytics Event|{EventPayload}", analyticsEvent.ToString());

            // DatetimeClient is a UTC round-trip timestamp, and the offset is the local zone in
            // seconds, so UTC+2 gives 7200.
            var input = new NativeAppEventInput()
            {
                DatetimeClient = DateTime.UtcNow.ToString("O"),
                DatetimeClientOffset = (int)DateTimeOffset.Now.Offset.TotalSeconds,
                Source = EventSource.MhLinux,
                SystemId = Auth.GetSystemId(),
                UnifiedId = unifiedId,
                Lang = _settingsService.AppLanguage,
                Connection = "unknown",
                Os = "LINUX",
                OsVersion = Environment.OSVersion.VersionString,
                AppVersion = Constants.AppMuseVersion.ToShortString(),
                BuildNumber = Constants.AppMuseVersion.Build.ToString(),
                Event = analyticsEvent.EventType,
                SessionId = sessionId,
                SessionNumber = sessionCount,
                Experiments = Core.GetFeatureConfigurations().Select(x => new RtExperimentInput { Id = x.Key, Variation = x.Value }).ToArray()
            };

            // Set page context if this is a page-related event
            if (analyticsEvent.Page.HasValue)
            {
                // Only events that carry a page shift the history. After Home and then Settings,
                // previous is Home and current is Settings.
                _previousPage = _currentPage;
                _currentPage = analyticsEvent.Page;
                _logger.LogDebug("Navigated from {From} to {To}", _previousPage, _currentPage);
            }

            // Every later event, page-related or not, carries the last known screen pair until the
            // next page event.
            if (_currentPage.HasValue) input.Screen = (Dorbeza.Generated.Cosmos.Page)_currentPage.Value;
            if (_previousPage.HasValue) input.PreviousScreen = (Dorbeza.Generated.Cosmos.Page)_previousPage.Value;

            if (!string.IsNullOrEmpty(analyticsEvent.Value))
                input.Value = (ValueScalar)analyticsEvent.Value;

            if (analyticsEvent.ProductType.HasValue)
                input.Item = JsonSerializer.Serialize(analyticsEvent.ProductType.Value, AnalyticEvent.AnalyticsJsonContext.Default.ProductType);

            if (!string.IsNullOrEmpty(analyticsEvent.ProductId))
                input.ItemId = analyticsEvent.ProductId;

            if (!string.IsNullOrEmpty(analyticsEvent.ProductName))
                input.ItemName = analyticsEvent.ProductName;

            input.Params = [.. analyticsEvent.Params.Select(x =>
            {
                // A parameter without a numeric Value is sent as StrValue, and otherwise only the
                // numeric Value is sent.
                if (!x.Value.HasValue)
                {
                    return new ParamsInput()
                    {
                        Key = x.Key,
                        StrValue = x.StringValue,
                    };
                }

                return new ParamsInput()
                {
                    Key = x.Key,
                    Value = x.Value,
                };
            })];

            if (analyticsEvent.EventType == NativeAppEventType.AppOpen)
                LaunchTime = DateTime.UtcNow;

            if (analyticsEvent.EventType == NativeAppEventType.AppForegroundSwitch)
                ForegroundTime = DateTime.UtcNow;

            // The channel is unbounded, so the write is not turned down for lack of room and
            // TrackEvent never blocks on sending.
            _eventChannel.Writer.TryWrite(input);
        }
    }

    /// <summary>
    /// With 25 records queued, this sends 10, then 10 more right away, then the last 5 once no more
    /// arrive before the one-second window ends.
    /// </summary>
    private async Task ProcessBatchedEventsAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var batch = new System.Collections.Generic.List<NativeAppEventInput>();
            var periodicTimer = new PeriodicTimer(BatchTime);

            // Waits until at least one record is readable. This returns false only if the channel
            // writer is completed, which ends the loop.
            while (await _eventChannel.Reader.WaitToReadAsync(cancellationToken))
            {
                var delayTask = Task.Delay(BatchTime, cancellationToken);

                // Collect events either until batch count reached or time completes
                while (batch.Count < BatchCount)
                {
                    if (_eventChannel.Reader.TryRead(out var analyticsEvent))
                    {
                        batch.Add(analyticsEvent);
                        continue;
                    }

                    // No more events ready, finish on timeout, restart this batch if event is ready.
                    var completedTask = await Task.WhenAny(_eventChannel.Reader.WaitToReadAsync(cancellationToken).AsTask(), delayTask);
                    if (completedTask == delayTask)
                        break;
                }

                // Send the batch
                if (batch.Count > 0)
                {
                    // The list is cleared whether or not the send succeeded, so a failed batch is
                    // not sent again.
                    await ProcessBatchAsync(batch, cancellationToken);
                    batch.Clear();
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Ignore wait cancellation.
        }
    }

    private async Task ProcessBatchAsync(System.Collections.Generic.List<NativeAppEventInput> batch, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Sending {Count} batched event/s: {Events}", batch.Count, string.Join(',', batch.Select(x => x.Event)));
        // All records of the batch go in one mutation call, and a failure is only logged at debug
        // level.
        var result = await _cosmosApi.ExecuteAsync(AnalyticsTrackEventMutation.Instance, new AnalyticsTrackEventArguments(batch.ToArray()), cancellationToken);
        if (result.IsFailure)
        {
            _logger.LogDebug("Failed to send analytic batch: Reason: {Reason}, Error: {Error}", result.Reason, result.Error);
        }
    }
}
