using System.CodeDom.Compiler;
using System.Text.Json.Serialization;

namespace Dorbeza.Generated.Cosmos;


[GeneratedCode("ZalraVex.CosmosGenerator", "1.0.0")]
public class NativeAppEventInput {
    [JsonPropertyName("app_version")]
    public required string AppVersion { get; set; }
    [JsonPropertyName("auth")]
    public AuthType? Auth { get; set; }
    [JsonPropertyName("build_number")]
    public required string BuildNumber { get; set; }
    [JsonPropertyName("connection")]
    public string? Connection { get; set; }
    [JsonPropertyName("country")]
    public string? Country { get; set; }
    [JsonPropertyName("datetime_client")]
    public required string DatetimeClient { get; set; }
    [JsonPropertyName("datetime_client_offset")]
    public required int DatetimeClientOffset { get; set; }
    [JsonPropertyName("device_manufacturer")]
    public string? DeviceManufacturer { get; set; }
    [JsonPropertyName("event")]
    public required NativeAppEventType Event { get; set; }
    [JsonPropertyName("experiments")]
    public RtExperimentInput[]? Experiments { get; set; }
    [JsonPropertyName("funnel_source")]
    public string? FunnelSource { get; set; }
    [JsonPropertyName("item")]
    public string? Item { get; set; }
    [JsonPropertyName("item_id")]
    public string? ItemId { get; set; }
    [JsonPropertyName("item_name")]
    public string? ItemName { get; set; }
    [JsonPropertyName("lang")]
    public string? Lang { get; set; }
    [JsonPropertyName("os")]
    public required string Os { get; set; }
    [JsonPropertyName("os_version")]
    public required string OsVersion { get; set; }
    [JsonPropertyName("params")]
    public ParamsInput[]? Params { get; set; }
    [JsonPropertyName("platform")]
    public int? Platform { get; set; }
    [JsonPropertyName("previous_screen")]
    public Page? PreviousScreen { get; set; }
    [JsonPropertyName("referrer")]
    public string? Referrer { get; set; }
    [JsonPropertyName("screen")]
    public Page? Screen { get; set; }
    [JsonPropertyName("session_id")]
    public required string SessionId { get; set; }
    [JsonPropertyName("session_number")]
    public int? SessionNumber { get; set; }
    [JsonPropertyName("source")]
    public required EventSource Source { get; set; }
    [JsonPropertyName("system_id")]
    public required string SystemId { get; set; }
    [JsonPropertyName("unified_id")]
    public required string UnifiedId { get; set; }
    [JsonPropertyName("url")]
    public string? Url { get; set; }
    [JsonPropertyName("utm_campaign")]
    public string? UtmCampaign { get; set; }
    [JsonPropertyName("utm_content")]
    public string? UtmContent { get; set; }
    [JsonPropertyName("utm_medium")]
    public string? UtmMedium { get; set; }
    [JsonPropertyName("utm_source")]
    public string? UtmSource { get; set; }
    [JsonPropertyName("utm_term")]
    public string? UtmTerm { get; set; }
    [JsonPropertyName("value")]
    public ValueScalar? Value { get; set; }
}
