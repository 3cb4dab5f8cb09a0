using System.CodeDom.Compiler;
using System.Text.Json.Serialization;

namespace Dorbeza.Generated.Cosmos;


[GeneratedCode("ZalraVex.CosmosGenerator", "1.0.0")]
public class ParamsInput {
    [JsonPropertyName("key")]
    public required string Key { get; set; }
    [JsonPropertyName("str_value")]
    public string? StrValue { get; set; }
    [JsonPropertyName("value")]
    public double? Value { get; set; }
}
