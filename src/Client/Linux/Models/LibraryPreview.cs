/*
 * Describes one audio or video preview of a library and converts the generated search type into
 * it. From maps the asset type to "audio" or "video", which TypeIcon then turns into icon class
 * names. Any other asset type makes From return null, so callers must filter the result.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Dorbeza.Client.Linux.Models;

public class LibraryPreview : ObservableObject
{
    public string Name { get; set; }
    public required string Type { get; set; }
    public required string Url { get; set; }

    [JsonIgnore]
    public string TypeIcon => Type switch
    {
        "video" => "fa-solid fa-video",
        "audio" => "fa-solid fa-play",
        _ => ""
    };

    public static LibraryPreview From(
        Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview x)
    {
        var type = x.Type switch
        {
            Generated.Cosmos.ProductPreviewAssetType.Audio => "audio",
            Generated.Cosmos.ProductPreviewAssetType.Video => "video",
            _ => null
        };

        return !string.IsNullOrEmpty(type)
            ? new LibraryPreview { Name = x.Title, Url = x.AssetFileUrl, Type = type }
            : null;
    }
}
