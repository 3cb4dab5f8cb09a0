// Stand-in for the core downloader library, which cannot be had here: analytics ids, feature
// configurations and event data.
using System.Collections.Concurrent;
using MuseHub.Core.CoreTypes;

namespace MuseHub.Core.Analytics;

/// <summary>
/// Session and unified ids plus the feature configurations set at start (--FC-key=value).
/// </summary>
public sealed class Analytics
{
    private readonly ConcurrentDictionary<string, string> _featureConfigurations = new(StringComparer.OrdinalIgnoreCase);
    private readonly string _sessionId = Guid.NewGuid().ToString("N");

    /// <summary>
    /// trackEvent receives events raised by the core; this stand-in raises none of its own.
    /// </summary>
    public Analytics(Action<EventData> trackEvent)
    {
    }

    public string GetSessionId() => _sessionId;

    /// <summary>
    /// Without sign-in the unified id is the machine's system id.
    /// </summary>
    public string GetUnifiedId() => Auth.GetSystemId();

    /// <summary>
    /// Sessions are not counted across runs; every run is session 1.
    /// </summary>
    public int GetSessionCount() => 1;

    public void SetFeatureConfiguration(string key, string value) => _featureConfigurations[key] = value;

    public string GetFeatureConfiguration(string key, string defaultValue)
        => _featureConfigurations.TryGetValue(key, out var value) ? value : defaultValue;

    public IReadOnlyDictionary<string, string> GetFeatureConfigurations() => new Dictionary<string, string>(_featureConfigurations);
}

/// <summary>
/// One event parameter, either text or a number.
/// </summary>
public readonly struct EventParam
{
    public EventParam(string key, string value)
    {
        Key = key;
        StringValue = value;
        Value = null;
    }

    public EventParam(string key, double value)
    {
        Key = key;
        StringValue = null;
        Value = value;
    }

    public string Key { get; }
    public string? StringValue { get; }
    public double? Value { get; }

    public override string ToString() => $"{Key}={(Value.HasValue ? Value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : StringValue)}";
}

/// <summary>
/// An event raised by the core. EventName is the wire name, e.g. "PRODUCT_INSTALL_SUCCESS".
/// </summary>
public readonly struct EventData
{
    public string EventName { get; init; }
    public string? Value { get; init; }
    public EventParam[] Params { get; init; }
    public ItemType? ProductType { get; init; }
    public string? ProductId { get; init; }
    public string? ProductName { get; init; }
}

public static class EventDataMarshaller
{
    public static EventData ConvertToManaged(Native.EventData data) => new()
    {
        EventName = data.EventName ?? string.Empty,
        Value = data.Value,
        Params = data.Params ?? [],
        ProductType = data.ProductType,
        ProductId = data.ProductId,
        ProductName = data.ProductName
    };
}

/// <summary>
/// The event form the downloader hands to its track-event callback.
/// </summary>
public static class Native
{
    public delegate void MuseHubAnalytics_track_event_proc(EventData eventData);

    public struct EventData
    {
        public string? EventName;
        public string? Value;
        public EventParam[]? Params;
        public ItemType? ProductType;
        public string? ProductId;
        public string? ProductName;
    }
}
