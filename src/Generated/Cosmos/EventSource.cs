using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Dorbeza.Converters;

namespace Dorbeza.Generated.Cosmos;

/// <summary>
/// The source of an analytics event.
/// </summary>
[GeneratedCode("MuseHub.CosmosGenerator", "1.0.0")]
[JsonConverter(typeof(DefaultFallbackStringEnumConverter<EventSource>))]
public enum EventSource
{
    /// <summary>
    /// Fallback for Enum default value.
    /// </summary>
    [JsonIgnore]
    Unknown,

    /// <summary>
    /// Event orginated from Muse Hub Linux.
    /// </summary>
    [JsonStringEnumMemberName("MH_LINUX")]
    MhLinux,

    /// <summary>
    /// Event orginated from Muse Hub Mac.
    /// </summary>
    [JsonStringEnumMemberName("MH_MAC")]
    MhMac,

    /// <summary>
    /// Event orginated from Muse Hub Web.
    /// </summary>
    [JsonStringEnumMemberName("MH_WEB")]
    MhWeb,

    /// <summary>
    /// Event orginated from Muse Hub Windows.
    /// </summary>
    [JsonStringEnumMemberName("MH_WINDOWS")]
    MhWindows,
}
