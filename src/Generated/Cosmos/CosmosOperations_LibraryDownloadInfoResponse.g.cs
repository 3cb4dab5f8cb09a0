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
public class LibraryDownloadInfoResponse_Product_ProductLibrary_LibraryInstrument_LibraryInstrumentAssetInfo
{
    [JsonPropertyName("fileRefreshUrl")]
    public required string FileRefreshUrl { get; set; }

    [JsonPropertyName("localPath")]
    public required string LocalPath { get; set; }

    [JsonPropertyName("md5Checksum")]
    public required string Md5Checksum { get; set; }
}

[GeneratedCode("DorbezaHub.CosmosGenerator", "1.0.0")]
public class LibraryDownloadInfoResponse_Product_ProductLibrary_LibraryInstrument
{
    [JsonPropertyName("definitionFileInfo")]
    public required LibraryDownloadInfoResponse_Product_ProductLibrary_LibraryInstrument_LibraryInstrumentAssetInfo
        DefinitionFileInfo { get; set; }

    [JsonPropertyName("samplesFileInfo")]
    public LibraryDownloadInfoResponse_Product_ProductLibrary_LibraryInstrument_LibraryInstrumentAssetInfo?
        SamplesFileInfo { get; set; }
}

[GeneratedCode("DorbezaHub.CosmosGenerator", "1.0.0")]
public class LibraryDownloadInfoResponse_Product_ProductLibrary
{
    [JsonPropertyName("latestVersion")]
    public required string LatestVersion { get; set; }

    [JsonPropertyName("title")]
    public required string Title { get; set; }

    [JsonPropertyName("instruments")]
    public required LibraryDownloadInfoResponse_Product_ProductLibrary_LibraryInstrument[] Instruments { get; set; }
}

[GeneratedCode("DorbezaHub.CosmosGenerator", "1.0.0")]
public class LibraryDownloadInfoResponse
{
    [JsonPropertyName("product")]
    public required LibraryDownloadInfoResponse_Product_ProductLibrary Product { get; set; }
}
