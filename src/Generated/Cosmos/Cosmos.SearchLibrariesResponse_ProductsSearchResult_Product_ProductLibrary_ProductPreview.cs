#pragma warning disable
using System.Net.Http;
using System.Net.Http.Json;
using Polly;

namespace Dorbeza.Generated.Cosmos {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MuseHub.CosmosGenerator", "1.0.0")]
    public class SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview
    {
        [System.Text.Json.Serialization.JsonPropertyName("title")]
        public string Title { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("assetFileUrl")]
        public required string AssetFileUrl { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("type")]
        public required ProductPreviewAssetType Type { get; set; }
    }
}
#pragma warning restore
