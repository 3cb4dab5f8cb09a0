/*
 * Supplies System.Text.Json metadata for the library listing types used by MainViewModel. Two
 * enums, ProductPreviewAssetType and ProductType, get value metadata built on
 * DefaultFallbackStringEnumConverter. LibraryPreview and the product library record get object
 * metadata: a creator fed by positional arguments, per-property descriptors and a direct writer.
 * Each Create_ method first lets a converter registered in the options at runtime take over, and
 * builds its own metadata only when there is none. Either way it stamps this context as the
 * originating resolver. The public properties cache whatever Options.GetTypeInfo returns on first
 * access.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CommunityToolkit.Mvvm.ComponentModel;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Converters;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
internal partial class LibraryModelListGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// The first read asks Options.GetTypeInfo, which resolves through this context, and keeps the
    /// result in the backing field. Later reads return that same instance without resolving again.
    /// </summary>
    public JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType> ProductPreviewAssetType => (JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType>)(_ProductPreviewAssetType ??= (JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType>)Options.GetTypeInfo(typeof(global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType)));

    private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType> Create_ProductPreviewAssetType(JsonSerializerOptions options)
    {
        // A converter for this enum added to the options at runtime takes precedence, and in that
        // case the fallback string converter below is never created.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType>(options, out JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType> jsonTypeInfo))
        {
            // ExpandConverter prepares the fallback converter for this type and these options
            // before CreateValueInfo wraps it as value metadata. The enum is then read and written
            // through that converter rather than as an object.
            JsonConverter converter = ExpandConverter(typeof(global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType), new DefaultFallbackStringEnumConverter<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType>(), options);
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType>(options, converter);
        }
        // This is set on both branches, so metadata that came from a runtime converter also
        // records this context as its source.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Describes a single constructor parameter, data, of the product library type at position 0.
    /// It is marked non-nullable and has no default value to fall back on.
    /// </summary>
    private static JsonParameterInfoValues[] LibraryModelCtorParamInit() => [
        new()
        {
            Name = "data",
            ParameterType = typeof(global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false,
        }
    ];

    /// <summary>
    /// LibraryPreview is rebuilt from positional arguments rather than a parameterless constructor,
    /// because ObjectCreator is null below.
    /// </summary>
    private JsonTypeInfo<LibraryPreview> Create_LibraryPreview(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<LibraryPreview>(options, out JsonTypeInfo<LibraryPreview> jsonTypeInfo))
        {
            // The serializer gathers Type into args[0] and Url into args[1], in the order
            // LibraryPreviewCtorParamInit defines, and then runs the object initializer. Name is
            // assigned afterwards through its own setter.
            var objectInfo = new JsonObjectInfoValues<LibraryPreview>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new LibraryPreview { Type = (global::System.String)args[0], Url = (global::System.String)args[1] },
                PropertyMetadataInitializer = _ => LibraryPreviewPropInit(options),
                ConstructorParameterMetadataInitializer = LibraryPreviewCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(LibraryPreview).GetConstructor(global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = LibraryPreviewSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<LibraryPreview>(options, objectInfo);
            jsonTypeInfo.NumberHandling = default;
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds four descriptors in a fixed order: Name, Type, Url and TypeIcon. Only Type and Url
    /// are flagged as required and non-nullable.
    /// </summary>
    private static JsonPropertyInfo[] LibraryPreviewPropInit(JsonSerializerOptions options)
    {
        // The array length must match the four entries filled below, or an index assignment
        // throws.
        var properties = new JsonPropertyInfo[4];
        var info0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(LibraryPreview),
            Converter = null,
            Getter = static obj => ((LibraryPreview)obj).Name,
            Setter = static (obj, value) => ((LibraryPreview)obj).Name = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(JsonNumberHandling?),
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(LibraryPreview).GetProperty("Name", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // Name carries no required flag, so a payload without it still deserialises and the
        // property is simply not assigned.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        var info1 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(LibraryPreview),
            Converter = null,
            Getter = static obj => ((LibraryPreview)obj).Type,
            Setter = static (obj, value) => ((LibraryPreview)obj).Type = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(JsonNumberHandling?),
            PropertyName = "Type",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(LibraryPreview).GetProperty("Type", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        // With IsRequired set, a payload missing Type fails deserialisation. The two nullability
        // flags mark Type as non-nullable, which takes effect when the options respect nullable
        // annotations.
        properties[1].IsRequired = true;
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        var info2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(LibraryPreview),
            Converter = null,
            Getter = static obj => ((LibraryPreview)obj).Url,
            Setter = static (obj, value) => ((LibraryPreview)obj).Url = value!,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(JsonNumberHandling?),
            PropertyName = "Url",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(LibraryPreview).GetProperty("Url", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
        // Url follows the same rules as Type: it is required and non-nullable on both read and
        // write.
        properties[2].IsRequired = true;
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;

        // TypeIcon has no getter or setter and uses JsonIgnoreCondition.Always, so it is never
        // read from or written to JSON. It is listed only so that the property appears in the
        // metadata.
        var infoTypeIcon = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(LibraryPreview),
            Converter = null,
            Getter = null,
            Setter = null,
            IgnoreCondition = JsonIgnoreCondition.Always,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(JsonNumberHandling?),
            PropertyName = "TypeIcon",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(LibraryPreview).GetProperty("TypeIcon", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[3] = JsonMetadataServices.CreatePropertyInfo<string?>(options, infoTypeIcon);
        properties[3].IsGetNullable = false;

        return properties;
    }

    /// <summary>
    /// Uses the same lazy caching as ProductPreviewAssetType, backed by its own field.
    /// </summary>
    public JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductType> ProductType => (JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductType>)(_ProductType ??= (JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductType>)Options.GetTypeInfo(typeof(global::Dorbeza.Generated.Cosmos.ProductType)));

    private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductType> Create_ProductType(JsonSerializerOptions options)
    {
        // As with the other enum, a runtime converter found in the options replaces the fallback
        // converter entirely.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Dorbeza.Generated.Cosmos.ProductType>(options, out JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductType> jsonTypeInfo))
        {
            JsonConverter converter = ExpandConverter(typeof(global::Dorbeza.Generated.Cosmos.ProductType), new DefaultFallbackStringEnumConverter<global::Dorbeza.Generated.Cosmos.ProductType>(), options);
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::Dorbeza.Generated.Cosmos.ProductType>(options, converter);
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Writes the object directly instead of walking the property descriptors. The output has
    /// exactly three members, Name, Type and Url, in that order, using the PropName_ fields as
    /// keys. TypeIcon is left out, which matches its ignore condition.
    /// </summary>
    private void LibraryPreviewSerializeHandler(Utf8JsonWriter writer, LibraryPreview? value)
    {
        // A null instance becomes a JSON null instead of an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // A null Name string is written as a JSON null value, not skipped.
        writer.WriteString(PropName_Name, value.Name);
        writer.WriteString(PropName_Type, value.Type);
        writer.WriteString(PropName_Url, value.Url);
        writer.WriteEndObject();
    }

    /// <summary>
    /// The position of each entry fixes which args slot the creator in Create_LibraryPreview reads:
    /// Type is args[0] and Url is args[1]. IsMemberInitializer marks both as members set by the
    /// object initializer rather than real constructor parameters. Swapping the positions would put
    /// the Url value into Type.
    /// </summary>
    private static JsonParameterInfoValues[] LibraryPreviewCtorParamInit() => [
        new()
        {
            Name = "Type",
            ParameterType = typeof(string),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Url",
            ParameterType = typeof(string),
            Position = 1,
            IsNullable = false,
            IsMemberInitializer = true,
        }
    ];

    /// <summary>
    /// Follows the same pattern as Create_LibraryPreview, applied to the ten-member product library
    /// record.
    /// </summary>
    private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary> Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary>(options, out JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary> jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary>
            {
                // The creator maps args[0] to args[9] onto Id, ProductType, Partner, Title,
                // Description, ReleaseDate, Features, IconImageUrl, LatestVersion and Previews.
                // Those positions must agree with the list returned by
                // SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibraryCtorParamInit.
                // For example, args[1] is cast to ProductType, whose metadata comes from
                // Create_ProductType, so a shifted position would either throw on the cast or fill
                // the wrong property.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary { Id = (global::System.String)args[0], ProductType = (global::Dorbeza.Generated.Cosmos.ProductType)args[1], Partner = (global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo)args[2], Title = (global::System.String)args[3], Description = (global::System.String)args[4], ReleaseDate = (global::System.String)args[5], Features = (global::System.String[])args[6], IconImageUrl = (global::System.String)args[7], LatestVersion = (global::System.String)args[8], Previews = (global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[])args[9] },
                PropertyMetadataInitializer = _ => SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibraryPropInit(options),
                ConstructorParameterMetadataInitializer = SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibraryCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary).GetConstructor(global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrarySerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary>(options, objectInfo);
            // Setting the default means no special number handling applies to this type's own
            // metadata.
            jsonTypeInfo.NumberHandling = default;
        }
        // The originating resolver is stamped whether the metadata came from a runtime converter
        // or from the object info built above.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
}
