using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Dorbeza.Converters;

namespace Dorbeza.Generated.Cosmos;

/// <summary>
/// The media type of the product preview asset. Can be "video", "audio" or "image".
/// </summary>
[GeneratedCode("MuseHub.CosmosGenerator", "1.0.0")]
[JsonConverter(typeof(DefaultFallbackStringEnumConverter<ProductPreviewAssetType>))]
public enum ProductPreviewAssetType
{
    /// <summary>
    /// Fallback for Enum default value.
    /// </summary>
    [JsonIgnore]
    Unknown,

    /// <summary>
    /// option for client.productPreviewAssetType.
    /// </summary>
    [JsonStringEnumMemberName("audio")]
    Audio,

    /// <summary>
    /// option for client.productPreviewAssetType.
    /// </summary>
    [JsonStringEnumMemberName("image")]
    Image,

    /// <summary>
    /// option for client.productPreviewAssetType.
    /// </summary>
    [JsonStringEnumMemberName("video")]
    Video,
}
