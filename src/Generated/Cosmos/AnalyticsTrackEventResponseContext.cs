using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dorbeza.Generated.Cosmos;

[JsonSourceGenerationOptions(WriteIndented = false)]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorbeza.Models.GraphQL.GraphQLResponse<global::Dorbeza.Generated.Cosmos.AnalyticsTrackEventResponse>))]
[global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorbeza.Generated.Cosmos.AnalyticsTrackEventResponse))]
public partial class AnalyticsTrackEventResponseContext : JsonSerializerContext, IJsonTypeInfoResolver
{
}
