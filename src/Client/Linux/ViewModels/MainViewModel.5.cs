using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Generated.Cosmos;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
    internal partial class LibraryModelListGenerationContext : JsonSerializerContext
    {
        private JsonTypeInfo<LibraryModel>? _LibraryModel;
        private JsonTypeInfo<List<LibraryModel>>? _ListLibraryModel;
        private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType>? _ProductPreviewAssetType;
        private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.ProductType>? _ProductType;
        private JsonTypeInfo<global::System.Uri>? _Uri;

        private static readonly JsonSerializerOptions s_defaultOptions = new()
        {
            WriteIndented = false
        };

        /// <summary>
        /// The default context, built over a copy of s_defaultOptions.
        /// </summary>
        public static LibraryModelListGenerationContext Default { get; } = new(new JsonSerializerOptions(s_defaultOptions));

        public LibraryModelListGenerationContext() : base(null)
        {
        }

        private static readonly JsonEncodedText PropName_Name = JsonEncodedText.Encode("Name");
        private static readonly JsonEncodedText PropName_Type = JsonEncodedText.Encode("Type");
        private static readonly JsonEncodedText PropName_Url = JsonEncodedText.Encode("Url");
        private static readonly JsonEncodedText PropName_Major = JsonEncodedText.Encode("Major");
        private static readonly JsonEncodedText PropName_Minor = JsonEncodedText.Encode("Minor");
        private static readonly JsonEncodedText PropName_Rev = JsonEncodedText.Encode("Rev");
        private static readonly JsonEncodedText PropName_Build = JsonEncodedText.Encode("Build");

        public JsonTypeInfo<LibraryModel> LibraryModel => _LibraryModel ??= (JsonTypeInfo<LibraryModel>)Options.GetTypeInfo(typeof(LibraryModel));

        private JsonTypeInfo<double> Create_Double(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out JsonTypeInfo<double>? jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<double>(options, JsonMetadataServices.DoubleConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<double?> Create_NullableDouble(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double?>(options, out JsonTypeInfo<double?>? jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<double?>(options, JsonMetadataServices.GetNullableConverter<double>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The cached list is read back through the parameterless constructor and the property
        /// setters, since stored JSON holds the library's own properties, not the search record.
        /// </summary>
        private JsonTypeInfo<LibraryModel> Create_LibraryModel(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<LibraryModel>(options, out JsonTypeInfo<LibraryModel>? jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<LibraryModel>
                {
                    ObjectCreator = static () => new LibraryModel(),
                    PropertyMetadataInitializer = _ => LibraryModelPropInit(options),
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<LibraryModel>(options, objectInfo);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<ImageSet> Create_ImageSet(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<ImageSet>(options, out JsonTypeInfo<ImageSet>? jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<ImageSet>
                {
                    ObjectWithParameterizedConstructorCreator = static args => new ImageSet((global::System.Uri)args[0]),
                    PropertyMetadataInitializer = _ => [Property<ImageSet, global::System.Uri>(options, "PrimaryImageUri", null, static obj => ((ImageSet)obj).PrimaryImageUri, null)],
                    ConstructorParameterMetadataInitializer = static () => [new() { Name = "PrimaryImageUri", ParameterType = typeof(global::System.Uri), Position = 0 }],
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<ImageSet>(options, objectInfo);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::MuseHub.Core.MuseVersion> Create_MuseVersion(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::MuseHub.Core.MuseVersion>(options, out JsonTypeInfo<global::MuseHub.Core.MuseVersion>? jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::MuseHub.Core.MuseVersion>
                {
                    ObjectCreator = static () => new global::MuseHub.Core.MuseVersion(),
                    PropertyMetadataInitializer = _ => MuseVersionPropInit(options),
                    SerializeHandler = MuseVersionSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::MuseHub.Core.MuseVersion>(options, objectInfo);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo> Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo>(options, out JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo>? jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo>
                {
                    ObjectWithParameterizedConstructorCreator = static args => new global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo { Name = (string)args[0] },
                    PropertyMetadataInitializer = _ =>
                    [
                        Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo, string>(options, "Name", "name", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo)obj).Name, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo)obj).Name = value!),
                        Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo, string>(options, "WebsiteUrl", "websiteUrl", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo)obj).WebsiteUrl, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo)obj).WebsiteUrl = value!),
                    ],
                    ConstructorParameterMetadataInitializer = static () => [new() { Name = "Name", ParameterType = typeof(string), Position = 0, IsMemberInitializer = true }],
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo>(options, objectInfo);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview> Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview>(options, out JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview>? jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview>
                {
                    ObjectWithParameterizedConstructorCreator = static args => new global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview { AssetFileUrl = (string)args[0], Type = (global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType)args[1] },
                    PropertyMetadataInitializer = _ =>
                    [
                        Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview, string>(options, "Title", "title", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview)obj).Title, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview)obj).Title = value!),
                        Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview, string>(options, "AssetFileUrl", "assetFileUrl", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview)obj).AssetFileUrl, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview)obj).AssetFileUrl = value!),
                        Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview, global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType>(options, "Type", "type", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview)obj).Type, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview)obj).Type = value),
                    ],
                    ConstructorParameterMetadataInitializer = static () =>
                    [
                        new() { Name = "AssetFileUrl", ParameterType = typeof(string), Position = 0, IsMemberInitializer = true },
                        new() { Name = "Type", ParameterType = typeof(global::Dorbeza.Generated.Cosmos.ProductPreviewAssetType), Position = 1, IsMemberInitializer = true },
                    ],
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview>(options, objectInfo);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[]> Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreviewArray(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[]>(options, out JsonTypeInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[]>? jsonTypeInfo))
            {
                var info = new JsonCollectionInfoValues<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[]>
                {
                    ObjectCreator = null,
                };
                jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview>(options, info);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibraryPropInit(JsonSerializerOptions options) =>
        [
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "Id", "id", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Id, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Id = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, global::Dorbeza.Generated.Cosmos.ProductType>(options, "ProductType", "productType", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).ProductType, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).ProductType = value),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo>(options, "Partner", "partner", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Partner, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Partner = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "Title", "title", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Title, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Title = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "Subtitle", "subtitle", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Subtitle, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Subtitle = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "Description", "description", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Description, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Description = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "ReleaseDate", "releaseDate", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).ReleaseDate, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).ReleaseDate = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string[]>(options, "Features", "features", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Features, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Features = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "IconImageUrl", "iconImageUrl", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).IconImageUrl, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).IconImageUrl = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "LatestVersion", "latestVersion", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).LatestVersion, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).LatestVersion = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, double?>(options, "DownloadSize", "downloadSize", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).DownloadSize, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).DownloadSize = value),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[]>(options, "Previews", "previews", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Previews, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).Previews = value!),
            Property<global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary, string>(options, "WhatIsNew", "whatIsNew", static obj => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).WhatIsNew, static (obj, value) => ((global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary)obj).WhatIsNew = value!),
        ];

        /// <summary>
        /// Positions match the args indexes used by the creator in
        /// Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary.
        /// </summary>
        private static JsonParameterInfoValues[] SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibraryCtorParamInit() =>
        [
            new() { Name = "Id", ParameterType = typeof(string), Position = 0, IsMemberInitializer = true },
            new() { Name = "ProductType", ParameterType = typeof(global::Dorbeza.Generated.Cosmos.ProductType), Position = 1, IsMemberInitializer = true },
            new() { Name = "Partner", ParameterType = typeof(global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo), Position = 2, IsMemberInitializer = true },
            new() { Name = "Title", ParameterType = typeof(string), Position = 3, IsMemberInitializer = true },
            new() { Name = "Description", ParameterType = typeof(string), Position = 4, IsMemberInitializer = true },
            new() { Name = "ReleaseDate", ParameterType = typeof(string), Position = 5, IsMemberInitializer = true },
            new() { Name = "Features", ParameterType = typeof(string[]), Position = 6, IsMemberInitializer = true },
            new() { Name = "IconImageUrl", ParameterType = typeof(string), Position = 7, IsMemberInitializer = true },
            new() { Name = "LatestVersion", ParameterType = typeof(string), Position = 8, IsMemberInitializer = true },
            new() { Name = "Previews", ParameterType = typeof(global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[]), Position = 9, IsMemberInitializer = true },
        ];

        private void SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrarySerializeHandler(Utf8JsonWriter writer, global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString("id", value.Id);
            writer.WritePropertyName("productType");
            JsonSerializer.Serialize(writer, value.ProductType, ProductType);
            writer.WritePropertyName("partner");
            JsonSerializer.Serialize(writer, value.Partner, Options.GetTypeInfo(typeof(global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo)));
            writer.WriteString("title", value.Title);
            writer.WriteString("subtitle", value.Subtitle);
            writer.WriteString("description", value.Description);
            writer.WriteString("releaseDate", value.ReleaseDate);
            writer.WritePropertyName("features");
            StringArraySerializeHandler(writer, value.Features);
            writer.WriteString("iconImageUrl", value.IconImageUrl);
            writer.WriteString("latestVersion", value.LatestVersion);
            writer.WritePropertyName("downloadSize");
            JsonSerializer.Serialize(writer, value.DownloadSize, Options.GetTypeInfo(typeof(double?)));
            writer.WritePropertyName("previews");
            JsonSerializer.Serialize(writer, value.Previews, Options.GetTypeInfo(typeof(global::Dorbeza.Generated.Cosmos.SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[])));
            writer.WriteString("whatIsNew", value.WhatIsNew);
            writer.WriteEndObject();
        }

        private static JsonPropertyInfo Property<TDeclaring, TValue>(JsonSerializerOptions options, string name, string? jsonName, Func<object, TValue>? getter, Action<object, TValue>? setter)
        {
            return JsonMetadataServices.CreatePropertyInfo(options, new JsonPropertyInfoValues<TValue>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(TDeclaring),
                Getter = getter,
                Setter = setter,
                PropertyName = name,
                JsonPropertyName = jsonName,
            });
        }
    }
}
