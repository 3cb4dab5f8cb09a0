namespace Dorbeza.Generated.Cosmos
{
    using System.Text.Json.Serialization;

    [JsonSourceGenerationOptions(WriteIndented = false)]
    [JsonSerializable(typeof(SearchLibrariesResponse))]
    [JsonSerializable(typeof(global::Dorbeza.Models.GraphQL.GraphQLResponse<SearchLibrariesResponse>))]
    public partial class SearchLibrariesResponseContext : JsonSerializerContext
    {
    }
}
