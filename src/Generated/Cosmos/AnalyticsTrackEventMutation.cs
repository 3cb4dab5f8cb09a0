using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Dorbeza.Models.GraphQL;
using System.Text.Json.Serialization.Metadata;

namespace Dorbeza.Generated.Cosmos;


[GeneratedCode("ZalraVex.CosmosGenerator", "1.0.0")]
public sealed class AnalyticsTrackEventMutation : IGraphQLOperation<AnalyticsTrackEventResponse, AnalyticsTrackEventArguments> {
    public static AnalyticsTrackEventMutation Instance { get; } = new();
    
    public string Body { get; } = """
mutation AnalyticsTrackEvent($input: [NativeAppEventInput!]!) { analyticsEvents_track_event(input: {native_app_events: $input})}
""";
    public string Hash { get; } = "f3255b95c100988d183809ea521c4b7a6090d7d1f98ae4a5a51bdfa79000a1d4";
    public string OperationName { get; } = "AnalyticsTrackEvent";
    public OperationType OperationType { get; } = OperationType.Mutation;
    
    private AnalyticsTrackEventMutation() {
    }
    
    /// <summary>
    /// GraphQL Response Type information for AOT reflection scenarios
    /// </summary>
    public JsonTypeInfo<GraphQLResponse<AnalyticsTrackEventResponse>> ResponseTypeInfo => AnalyticsTrackEventResponseContext.Default.GraphQLResponseAnalyticsTrackEventResponse;
    
    /// <summary>
    /// Variables Type information for AOT reflection scenarios
    /// </summary>
    public JsonTypeInfo<AnalyticsTrackEventArguments> TypeInfo =>
      AnalyticsTrackEventArgumentsContext.Default.AnalyticsTrackEventArguments;
    
    public JsonTypeInfo<GraphQLRequest<AnalyticsTrackEventArguments>> RequestTypeInfo => AnalyticsTrackEventArgumentsContext.Default.GraphQLRequestAnalyticsTrackEventArguments;
}
