#pragma warning disable
using System.Net.Http;
using System.Net.Http.Json;
using Polly;

namespace Dorbeza.Generated.Cosmos {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MuseHub.CosmosGenerator", "1.0.0")]
    public class SearchLibrariesResponse_ProductsSearchResult
    {
        [System.Text.Json.Serialization.JsonPropertyName("items")]
        public required SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary[] Items { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("totalCount")]
        public required int TotalCount { get; set; }
    }
}
#pragma warning restore
