#pragma warning disable
using System.Net.Http;
using System.Net.Http.Json;
using Polly;

namespace Dorbeza.Generated.Cosmos {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("MuseHub.CosmosGenerator", "1.0.0")]
    public class SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public required string Id { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("productType")]
        public required ProductType ProductType { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("partner")]
        public required SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo Partner { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("title")]
        public required string Title { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("subtitle")]
        public string Subtitle { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public required string Description { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("releaseDate")]
        public required string ReleaseDate { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("features")]
        public required string[] Features { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("iconImageUrl")]
        public required string IconImageUrl { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("latestVersion")]
        public required string LatestVersion { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("downloadSize")]
        public double? DownloadSize { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("previews")]
        public required SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[] Previews { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("whatIsNew")]
        public string WhatIsNew { get; set; }
    }
}
#pragma warning restore
