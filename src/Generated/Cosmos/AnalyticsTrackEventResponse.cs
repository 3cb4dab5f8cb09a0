using Dorbeza.Models.GraphQL;
using System.Buffers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dorbeza.Generated.Cosmos;

[System.CodeDom.Compiler.GeneratedCodeAttribute("DorbezaHub.CosmosGenerator", "1.0.0")]
public class AnalyticsTrackEventResponse
{
	[JsonPropertyName("analyticsEvents_track_event")]
	public bool? AnalyticsEventsTrackEvent { get; set; }
}
