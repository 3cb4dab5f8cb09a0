using System.Text.Json;
using System.Text.Json.Serialization;
using Dorbeza.Models;
using Dorbeza.Models.GraphQL;

namespace Dorbeza.Generated.Cosmos
{
    [JsonSourceGenerationOptions(WriteIndented = false)]
    [JsonSerializable(typeof(SearchLibrariesArguments))]
    [JsonSerializable(typeof(Dorbeza.Models.GraphQL.GraphQLRequest<SearchLibrariesArguments>))]
    public partial class SearchLibrariesArgumentsContext : JsonSerializerContext
    {
    }
}
