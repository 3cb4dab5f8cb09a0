#pragma warning disable
using System.Net.Http;
using System.Net.Http.Json;
using Polly;

namespace Dorbeza.Generated.Cosmos {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MuseHub.CosmosGenerator", "1.0.0")]
    public class SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo
    {
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        public required string Name { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("websiteUrl")]
        public string WebsiteUrl { get; set; }
    }
}
#pragma warning restore
