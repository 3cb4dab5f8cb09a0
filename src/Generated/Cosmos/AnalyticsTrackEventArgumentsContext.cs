using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using Dorbeza.Converters;
using Dorbeza.Models.GraphQL;

namespace Dorbeza.Generated.Cosmos
{
    [JsonSourceGenerationOptions(WriteIndented = false)]
    [JsonSerializable(typeof(AnalyticsTrackEventArguments))]
    [JsonSerializable(typeof(GraphQLRequest<AnalyticsTrackEventArguments>))]
    public partial class AnalyticsTrackEventArgumentsContext : JsonSerializerContext
    {
    }
}
