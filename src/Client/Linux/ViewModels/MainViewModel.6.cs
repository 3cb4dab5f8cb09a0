/*
 * Supplies System.Text.Json metadata for a list of library models, library previews, string
 * collections, a four-part version value and the simple types they contain. The options ask the
 * explicit IJsonTypeInfoResolver.GetTypeInfo for a type, and it dispatches on exact type to a
 * Create_ method. Each Create_ method first looks for a matching converter registered in the
 * options, which then wins over the built-in metadata. Otherwise it builds default value, list or
 * array metadata, and in both cases it marks this context as the originating resolver. The
 * ListLibraryModel and Uri properties fetch their metadata once through base.Options and cache it,
 * and the serialize handlers write collections and the version object straight to a
 * Utf8JsonWriter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using CommunityToolkit.Mvvm.ComponentModel;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Generated.Cosmos;
using MuseHub.Core;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
	internal partial class LibraryModelListGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
	{
		protected override JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;

		public LibraryModelListGenerationContext(JsonSerializerOptions options) : base(options)
		{
		}

		/// <summary>
		/// Lets a converter registered in the options override this context's own metadata for
		/// TJsonMetadataType. On a match it wraps that converter in value metadata and returns
		/// true; otherwise the out value is null and the caller builds its own metadata.
		/// </summary>
		private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType>? jsonTypeInfo)
		{
			// A factory converter has already been expanded here, so what comes back is a concrete
			// converter for this exact type.
			JsonConverter? runtimeConverterForType = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
			if (runtimeConverterForType != null)
			{
				// Value metadata treats the type as opaque, so the converter alone decides how to
				// read and write it, and no property or collection metadata is built.
				jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, runtimeConverterForType);
				return true;
			}
			jsonTypeInfo = null;
			return false;
		}

		/// <summary>
		/// Scans options.Converters in list order and returns the first one whose CanConvert
		/// accepts the type. For example, with converters [A for string, B for any type], string
		/// resolves to A and int to B. Null entries are skipped, and null is returned when nothing
		/// matches.
		/// </summary>
		private static JsonConverter? GetRuntimeConverterForType(Type type, JsonSerializerOptions options)
		{
			for (int i = 0; i < options.Converters.Count; i++)
			{
				JsonConverter? obj = options.Converters[i];
				if (obj != null && obj.CanConvert(type))
				{
					// CanConvert was checked on the line above, so the check inside
					// ExpandConverter is turned off.
					return ExpandConverter(type, obj, options, validateCanConvert: false);
				}
			}
			return null;
		}

		/// <summary>
		/// Turns a converter into one usable for a single type. When validateCanConvert is true it
		/// rejects an incompatible converter, and a factory is asked for a concrete converter.
		/// </summary>
		private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
		{
			if (validateCanConvert && !converter.CanConvert(type))
			{
				throw new InvalidOperationException($"The converter '{converter.GetType()}' is not compatible with the type '{type}'.");
			}
			// A factory is expanded only one level. A factory that returns null or another factory
			// is rejected instead of being expanded again.
			if (converter is JsonConverterFactory jsonConverterFactory)
			{
				converter = jsonConverterFactory.CreateConverter(type, options);
				if (converter == null || converter is JsonConverterFactory)
				{
					throw new InvalidOperationException($"The converter '{jsonConverterFactory.GetType()}' cannot return null or a JsonConverterFactory instance.");
				}
			}
			return converter;
		}

		public JsonTypeInfo<List<LibraryModel>> ListLibraryModel
		{
			get
			{
				// The first read goes through Options.GetTypeInfo, which comes back through this
				// context's resolver to Create_ListLibraryModel, and the result is cached. The
				// cast assumes the options hand back metadata of exactly this generic type.
				return _ListLibraryModel ?? (_ListLibraryModel = (JsonTypeInfo<List<LibraryModel>>)base.Options.GetTypeInfo(typeof(List<LibraryModel>)));
			}
		}

		/// <summary>
		/// TryGetTypeInfo is used so that a type the options cannot resolve gives null instead of
		/// an exception.
		/// </summary>
		public override JsonTypeInfo? GetTypeInfo(Type type)
		{
			JsonTypeInfo? typeInfo;
			base.Options.TryGetTypeInfo(type, out typeInfo);
			return typeInfo;
		}

		/// <summary>
		/// Matches by exact type only, so a type not listed here, even a subclass of a listed type,
		/// gets null and is left to any other resolver. double and double? are separate cases, and
		/// each call builds new metadata.
		/// </summary>
		JsonTypeInfo? IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
		{
			if (type == typeof(double))
			{
				return Create_Double(options);
			}
			if (type == typeof(double?))
			{
				return Create_NullableDouble(options);
			}
			if (type == typeof(ImageSet))
			{
				return Create_ImageSet(options);
			}
			if (type == typeof(LibraryModel))
			{
				return Create_LibraryModel(options);
			}
			if (type == typeof(LibraryPreview))
			{
				return Create_LibraryPreview(options);
			}
			if (type == typeof(ProductPreviewAssetType))
			{
				return Create_ProductPreviewAssetType(options);
			}
			if (type == typeof(ProductType))
			{
				return Create_ProductType(options);
			}
			if (type == typeof(SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary))
			{
				return Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary(options);
			}
			if (type == typeof(SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo))
			{
				return Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_PartnerInfo(options);
			}
			if (type == typeof(SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview))
			{
				return Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview(options);
			}
			if (type == typeof(SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreview[]))
			{
				return Create_SearchLibrariesResponse_ProductsSearchResult_Product_ProductLibrary_ProductPreviewArray(options);
			}
			if (type == typeof(MuseVersion))
			{
				return Create_MuseVersion(options);
			}
			if (type == typeof(List<LibraryModel>))
			{
				return Create_ListLibraryModel(options);
			}
			if (type == typeof(ObservableCollection<LibraryPreview>))
			{
				return Create_ObservableCollectionLibraryPreview(options);
			}
			if (type == typeof(ObservableCollection<string>))
			{
				return Create_ObservableCollectionString(options);
			}
			if (type == typeof(DateTime))
			{
				return Create_DateTime(options);
			}
			if (type == typeof(global::System.Uri))
			{
				return Create_Uri(options);
			}
			if (type == typeof(int))
			{
				return Create_Int32(options);
			}
			if (type == typeof(string))
			{
				return Create_String(options);
			}
			if (type == typeof(string[]))
			{
				return Create_StringArray(options);
			}
			return null;
		}

		/// <summary>
		/// Metadata for List&lt;LibraryModel&gt;. On reads, ObjectCreator gives an empty list that
		/// the serializer fills. On writes, ListLibraryModelSerializeHandler writes the array
		/// directly.
		/// </summary>
		private JsonTypeInfo<List<LibraryModel>> Create_ListLibraryModel(JsonSerializerOptions options)
		{
			JsonTypeInfo<List<LibraryModel>> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				JsonCollectionInfoValues<List<LibraryModel>> jsonCollectionInfoValues = new JsonCollectionInfoValues<List<LibraryModel>>
				{
					ObjectCreator = () => new List<LibraryModel>(),
					SerializeHandler = ListLibraryModelSerializeHandler
				};
				// This branch runs only when no registered converter handles the list.
				// NumberHandling is then cleared, and the following assignment marks this context
				// as the owner on both paths.
				jsonTypeInfo = JsonMetadataServices.CreateListInfo<List<LibraryModel>, LibraryModel>(options, jsonCollectionInfoValues);
				((JsonTypeInfo)jsonTypeInfo).NumberHandling = null;
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// A null list is written as JSON null and an empty list as []. Otherwise each element is
		/// written in index order.
		/// </summary>
		private void ListLibraryModelSerializeHandler(Utf8JsonWriter writer, List<LibraryModel>? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartArray();
			for (int i = 0; i < value.Count; i++)
			{
				// Each element goes through JsonSerializer with the LibraryModel metadata, so that
				// type's own metadata and any converter chosen for it apply to every item.
				JsonSerializer.Serialize(writer, value[i], LibraryModel);
			}
			writer.WriteEndArray();
		}

		/// <summary>
		/// Same pattern as the LibraryModel list. CreateIListInfo is used because the collection is
		/// an IList and not a List.
		/// </summary>
		private JsonTypeInfo<ObservableCollection<LibraryPreview>> Create_ObservableCollectionLibraryPreview(JsonSerializerOptions options)
		{
			JsonTypeInfo<ObservableCollection<LibraryPreview>> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				JsonCollectionInfoValues<ObservableCollection<LibraryPreview>> jsonCollectionInfoValues = new JsonCollectionInfoValues<ObservableCollection<LibraryPreview>>
				{
					ObjectCreator = () => new ObservableCollection<LibraryPreview>(),
					SerializeHandler = ObservableCollectionLibraryPreviewSerializeHandler
				};
				jsonTypeInfo = JsonMetadataServices.CreateIListInfo<ObservableCollection<LibraryPreview>, LibraryPreview>(options, jsonCollectionInfoValues);
				((JsonTypeInfo)jsonTypeInfo).NumberHandling = null;
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// Elements are passed straight to LibraryPreviewSerializeHandler rather than through
		/// JsonSerializer.Serialize, which the LibraryModel list uses.
		/// </summary>
		private void ObservableCollectionLibraryPreviewSerializeHandler(Utf8JsonWriter writer, ObservableCollection<LibraryPreview>? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartArray();
			for (int i = 0; i < value.Count; i++)
			{
				LibraryPreviewSerializeHandler(writer, value[i]);
			}
			writer.WriteEndArray();
		}

		/// <summary>
		/// String collection metadata: reads fill a new ObservableCollection&lt;string&gt;, and
		/// writes go through ObservableCollectionStringSerializeHandler.
		/// </summary>
		private JsonTypeInfo<ObservableCollection<string>> Create_ObservableCollectionString(JsonSerializerOptions options)
		{
			JsonTypeInfo<ObservableCollection<string>> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				JsonCollectionInfoValues<ObservableCollection<string>> jsonCollectionInfoValues = new JsonCollectionInfoValues<ObservableCollection<string>>
				{
					ObjectCreator = () => new ObservableCollection<string>(),
					SerializeHandler = ObservableCollectionStringSerializeHandler
				};
				jsonTypeInfo = JsonMetadataServices.CreateIListInfo<ObservableCollection<string>, string>(options, jsonCollectionInfoValues);
				((JsonTypeInfo)jsonTypeInfo).NumberHandling = null;
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		private void ObservableCollectionStringSerializeHandler(Utf8JsonWriter writer, ObservableCollection<string>? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartArray();
			for (int i = 0; i < value.Count; i++)
			{
				// Utf8JsonWriter writes a null string element as JSON null, so ["a", null] comes
				// out as ["a",null].
				writer.WriteStringValue(value[i]);
			}
			writer.WriteEndArray();
		}

		/// <summary>
		/// Without a registered converter, DateTime uses the built-in converter, which reads and
		/// writes ISO 8601 text.
		/// </summary>
		private JsonTypeInfo<DateTime> Create_DateTime(JsonSerializerOptions options)
		{
			JsonTypeInfo<DateTime> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				jsonTypeInfo = JsonMetadataServices.CreateValueInfo<DateTime>(options, JsonMetadataServices.DateTimeConverter);
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		public JsonTypeInfo<global::System.Uri> Uri
		{
			get
			{
				// Cached the same way as ListLibraryModel. The first read goes through Options and
				// then Create_Uri.
				return _Uri ?? (_Uri = (JsonTypeInfo<global::System.Uri>)base.Options.GetTypeInfo(typeof(global::System.Uri)));
			}
		}

		private JsonTypeInfo<global::System.Uri> Create_Uri(JsonSerializerOptions options)
		{
			JsonTypeInfo<global::System.Uri> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				// The built-in Uri converter writes the URI as a JSON string.
				jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.Uri>(options, JsonMetadataServices.UriConverter);
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		private JsonTypeInfo<int> Create_Int32(JsonSerializerOptions options)
		{
			JsonTypeInfo<int> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				// Int32 falls back to the built-in number converter. NumberHandling is left at the
				// options' setting because it is not changed here.
				jsonTypeInfo = JsonMetadataServices.CreateValueInfo<int>(options, JsonMetadataServices.Int32Converter);
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		private JsonTypeInfo<string> Create_String(JsonSerializerOptions options)
		{
			JsonTypeInfo<string> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				// Strings fall back to the built-in string converter unless one in the options
				// claims string.
				jsonTypeInfo = JsonMetadataServices.CreateValueInfo<string>(options, JsonMetadataServices.StringConverter);
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// Array metadata passes no ObjectCreator, because an array has no parameterless
		/// constructor to start from, and CreateArrayInfo supplies the read side.
		/// </summary>
		private JsonTypeInfo<string[]> Create_StringArray(JsonSerializerOptions options)
		{
			JsonTypeInfo<string[]> jsonTypeInfo;
			if (!TryGetTypeInfoForRuntimeCustomConverter(options, out jsonTypeInfo))
			{
				JsonCollectionInfoValues<string[]> jsonCollectionInfoValues = new JsonCollectionInfoValues<string[]>
				{
					ObjectCreator = null,
					SerializeHandler = StringArraySerializeHandler
				};
				jsonTypeInfo = JsonMetadataServices.CreateArrayInfo<string>(options, jsonCollectionInfoValues);
				((JsonTypeInfo)jsonTypeInfo).NumberHandling = null;
			}
			((JsonTypeInfo)jsonTypeInfo).OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// A null array becomes JSON null, and an empty array becomes [].
		/// </summary>
		private void StringArraySerializeHandler(Utf8JsonWriter writer, string?[]? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			writer.WriteStartArray();
			for (int i = 0; i < value.Length; i++)
			{
				// A null element becomes JSON null here as well, through WriteStringValue.
				writer.WriteStringValue(value[i]);
			}
			writer.WriteEndArray();
		}

		/// <summary>
		/// Builds the read and write metadata for the four int fields of MuseVersion. Every
		/// setter throws, so a version can be written but reading one back with values fails.
		/// </summary>
		private static JsonPropertyInfo[] MuseVersionPropInit(JsonSerializerOptions options)
		{
			// The four entries describe the public instance fields Major, Minor, Rev and Build, in
			// that order (IsProperty is false). Each getter reads its field from the boxed object.
			// AttributeProviderFactory looks each field up by reflection, including non-public
			// binding, so that its attributes can be read.
			return new JsonPropertyInfo[4]
			{
			JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
			{
				IsProperty = false,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::MuseHub.Core.MuseVersion),
				Converter = null,
				Getter = (object obj) => ((global::MuseHub.Core.MuseVersion)obj).Major,
				Setter = delegate(object obj, int value)
				{
					// Deserialization cannot set this field, so any JSON that supplies Major for a
					// MuseVersion throws here instead of being ignored.
					throw new InvalidOperationException("The member 'MuseVersion.Major' has been annotated with the JsonIncludeAttribute but is not visible to the source generator.");
				},
				IgnoreCondition = null,
				HasJsonInclude = true,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Major",
				JsonPropertyName = null,
				AttributeProviderFactory = () => typeof(global::MuseHub.Core.MuseVersion).GetField("Major", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			}),
			JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
			{
				IsProperty = false,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::MuseHub.Core.MuseVersion),
				Converter = null,
				Getter = (object obj) => ((global::MuseHub.Core.MuseVersion)obj).Minor,
				Setter = delegate(object obj, int value)
				{
					// Same throwing setter as Major: a Minor value in incoming JSON makes
					// deserialization fail.
					throw new InvalidOperationException("The member 'MuseVersion.Minor' has been annotated with the JsonIncludeAttribute but is not visible to the source generator.");
				},
				IgnoreCondition = null,
				HasJsonInclude = true,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Minor",
				JsonPropertyName = null,
				AttributeProviderFactory = () => typeof(global::MuseHub.Core.MuseVersion).GetField("Minor", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			}),
			JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
			{
				IsProperty = false,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::MuseHub.Core.MuseVersion),
				Converter = null,
				Getter = (object obj) => ((global::MuseHub.Core.MuseVersion)obj).Rev,
				Setter = delegate(object obj, int value)
				{
					// Same throwing setter: a Rev value in the input fails the read.
					throw new InvalidOperationException("The member 'MuseVersion.Rev' has been annotated with the JsonIncludeAttribute but is not visible to the source generator.");
				},
				IgnoreCondition = null,
				HasJsonInclude = true,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Rev",
				JsonPropertyName = null,
				AttributeProviderFactory = () => typeof(global::MuseHub.Core.MuseVersion).GetField("Rev", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			}),
			JsonMetadataServices.CreatePropertyInfo<int>(options, new JsonPropertyInfoValues<int>
			{
				IsProperty = false,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::MuseHub.Core.MuseVersion),
				Converter = null,
				Getter = (object obj) => ((global::MuseHub.Core.MuseVersion)obj).Build,
				Setter = delegate(object obj, int value)
				{
					// Same throwing setter: a Build value in the input fails the read.
					throw new InvalidOperationException("The member 'MuseVersion.Build' has been annotated with the JsonIncludeAttribute but is not visible to the source generator.");
				},
				IgnoreCondition = null,
				HasJsonInclude = true,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Build",
				JsonPropertyName = null,
				AttributeProviderFactory = () => typeof(global::MuseHub.Core.MuseVersion).GetField("Build", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			})
			};
		}

		/// <summary>
		/// Writes the version as one object with four numbers in a fixed order under the PropName_
		/// encoded names. For example, Major 1, Minor 2, Rev 3 and Build 4 produce four number
		/// members carrying 1, 2, 3 and 4. The value is not checked for null before its fields are
		/// read.
		/// </summary>
		private void MuseVersionSerializeHandler(Utf8JsonWriter writer, global::MuseHub.Core.MuseVersion value)
		{
			writer.WriteStartObject();
			writer.WriteNumber(PropName_Major, value.Major);
			writer.WriteNumber(PropName_Minor, value.Minor);
			writer.WriteNumber(PropName_Rev, value.Rev);
			writer.WriteNumber(PropName_Build, value.Build);
			writer.WriteEndObject();
		}
	}
}
