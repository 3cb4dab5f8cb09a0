using System.CodeDom.Compiler;
using System.Text.Json.Serialization;

namespace Dorbeza.Generated.Cosmos;


[GeneratedCode("ZalraVex.CosmosGenerator", "1.0.0")]
public class RtExperimentInput {
    [JsonPropertyName("id")]
    public required string Id { get; set; }
    [JsonPropertyName("variation")]
    public required string Variation { get; set; }
}
