using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Dorbeza.Converters;

namespace Dorbeza.Generated.Cosmos;

/// <summary>
/// The different types of assets found on the website and MuseHub.
/// </summary>
[GeneratedCode("MuseHub.CosmosGenerator", "1.0.0")]
[JsonConverter(typeof(DefaultFallbackStringEnumConverter<ProductType>))]
public enum ProductType
{
    /// <summary>
    /// Fallback for Enum default value.
    /// </summary>
    [JsonIgnore]
    Unknown,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("api")]
    Api,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("application")]
    Application,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("element")]
    Element,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("elementPack")]
    ElementPack,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("library")]
    Library,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("plugin")]
    Plugin,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("project")]
    Project,

    /// <summary>
    /// option for client.productType.
    /// </summary>
    [JsonStringEnumMemberName("tutorial")]
    Tutorial,
}
