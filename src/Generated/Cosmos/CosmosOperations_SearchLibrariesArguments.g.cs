using System.Buffers;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Dorbeza.Models.GraphQL;

namespace Dorbeza.Generated.Cosmos;

[GeneratedCode("DorbezaHub.CosmosGenerator", "1.0.0")]
public sealed partial record SearchLibrariesArguments(
    [property: JsonPropertyName("locale")] string Locale) 
{
}
