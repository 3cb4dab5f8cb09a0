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
public sealed class SearchLibrariesQuery : IGraphQLOperation<SearchLibrariesResponse, SearchLibrariesArguments>
{
    public static SearchLibrariesQuery Instance { get; } = new SearchLibrariesQuery();

    public string Body { get; }  = @"query SearchLibraries($locale: String) { products_search(libraryCompatibility: dorbezaSoundManager, productType: library) { items { ... on ProductLibrary { id productType partner { name websiteUrl } title(locale: {locale: $locale}) subtitle(locale: {locale: $locale}) description(locale: {locale: $locale}) releaseDate features(locale: {locale: $locale}) iconImageUrl latestVersion downloadSize previews { ... on ProductPreviewBase { title(locale: {locale: $locale}) assetFileUrl type } } whatIsNew } } totalCount }}";

    public string Hash { get; } = "715397f5ce4b36de54c405b7971476dacdef77610048d6c238bf02409edd6926";

    public string OperationName { get; } = "SearchLibraries";

    public OperationType OperationType { get; }

    private SearchLibrariesQuery()
    {
    }

    public JsonTypeInfo<GraphQLResponse<SearchLibrariesResponse>> ResponseTypeInfo
        => SearchLibrariesResponseContext.Default.GraphQLResponseSearchLibrariesResponse;

    public JsonTypeInfo<SearchLibrariesArguments> TypeInfo
        => SearchLibrariesArgumentsContext.Default.SearchLibrariesArguments;

    public JsonTypeInfo<GraphQLRequest<SearchLibrariesArguments>> RequestTypeInfo
        => SearchLibrariesArgumentsContext.Default.GraphQLRequestSearchLibrariesArguments;
}
