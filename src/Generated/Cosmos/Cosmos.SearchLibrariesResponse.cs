#pragma warning disable
using System.Net.Http;
using System.Net.Http.Json;
using Polly;

namespace Dorbeza.Generated.Cosmos {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MuseHub.CosmosGenerator", "1.0.0")]
    public class SearchLibrariesResponse
    {
        [System.Text.Json.Serialization.JsonPropertyName("products_search")]
        public required SearchLibrariesResponse_ProductsSearchResult ProductsSearch { get; set; }
    }
}
#pragma warning restore
