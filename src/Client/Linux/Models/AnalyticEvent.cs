/*
 * Holds one analytics event as an immutable value. It is built either from a bare event type or
 * from a core EventData. The core conversion parses the event name into the enum through the
 * source-generated JSON context and maps the core item type onto the generated product type.
 * ToString writes the event type alone when no detail is set; otherwise it adds a pipe and a
 * comma-separated list of the fields that are set.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dorbeza.Generated.Cosmos;
using MuseHub.Core.Analytics;
using MuseHub.Core.CoreTypes;

namespace Dorbeza.Client.Linux.Models;

public readonly partial struct AnalyticEvent
{
    [JsonSerializable(typeof(NativeAppEventTypeHolder))]
    [JsonSerializable(typeof(ProductType))]
    public partial class AnalyticsJsonContext : JsonSerializerContext;

    public class NativeAppEventTypeHolder
    {
        [JsonPropertyName("type")]
        public required NativeAppEventType Type { get; init; }
    }

    public NativeAppEventType EventType { get; init; }
    public string? Value { get; init; }
    public EventParam[] Params { get; init; }
    public ProductType? ProductType { get; init; }
    public string? ProductId { get; init; }
    public string? ProductName { get; init; }
    public Page? Page { get; init; }

    public AnalyticEvent(NativeAppEventType eventType)
    {
        Value = null;
        ProductType = null;
        ProductId = null;
        ProductName = null;
        Page = null;
        Params = [];
        EventType = eventType;
    }

    public AnalyticEvent(in EventData coreEvent)
    {
        // Page has no counterpart in the core event, so it stays null on this path.
        Page = null;
        Params = [];
        // The name becomes the "type" value of a small JSON object and is deserialized through the
        // source-generated context, so the enum's JSON conversion decides which member it matches.
        EventType = JsonSerializer.Deserialize<NativeAppEventTypeHolder>(
            $$"""{"type":"{{coreEvent.EventName}}"}""", 
            AnalyticsJsonContext.Default.NativeAppEventTypeHolder)!.Type;
        Value = coreEvent.Value;
        Params = coreEvent.Params;
        // Only the four listed item types have a product type; any other value leaves ProductType
        // null, and ToString then omits it.
        ProductType = coreEvent.ProductType switch {
            ItemType.Library => Generated.Cosmos.ProductType.Library,
            ItemType.Application => Generated.Cosmos.ProductType.Application,
            ItemType.Plugin => Generated.Cosmos.ProductType.Plugin,
            ItemType.Element => Generated.Cosmos.ProductType.Element,
            _ => null
        };
        ProductId = coreEvent.ProductId;
        ProductName = coreEvent.ProductName;
    }

    public override string ToString()
    {
        StringBuilder builder = new();
        builder.Append(EventType);
        // ProductName is not part of this check, so an event whose only detail is a name prints
        // just its type.
        if (string.IsNullOrEmpty(Value) && Params.Length == 0 && ProductType is null && string.IsNullOrEmpty(ProductId) && Page is null)
            return builder.ToString();
        builder.Append('|');
        if (!string.IsNullOrEmpty(Value))
            builder.Append("Value = ").Append(Value).Append(", ");
        if (Params.Length > 0)
            builder.Append("Params = [").Append(string.Join(',', Params)).Append("], ");
        if (ProductType is not null)
            builder.Append("ProductType = ").Append(ProductType).Append(", ");
        if (!string.IsNullOrEmpty(ProductId))
            builder.Append("ProductId = ").Append(ProductId).Append(", ");
        if (!string.IsNullOrEmpty(ProductName))
            builder.Append("ProductName = ").Append(ProductName).Append(", ");
        if (Page is not null)
            builder.Append("Page = ").Append(Page).Append(", ");
        // Each appended field ends in ", ", and this point is reached only after at least one
        // field was written, so dropping two characters removes the last separator. For example,
        // Value "x" alone yields "Type|Value = x".
        builder.Remove(builder.Length - 2, 2);
        return builder.ToString();
    }
}
