/*
 * Reads a string-form enum value through the standard System.Text.Json enum converter and returns
 * a fallback value when that read throws a JsonException, so a bad value does not fail the whole
 * deserialization. CreateConverter wraps whatever converter the base factory builds in a nested
 * decorator. The decorator keeps a reference to this factory so the overridable fallback is chosen
 * at read time. Writing passes straight through unchanged.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorbeza.Converters;

public class DefaultFallbackStringEnumConverter<T>(JsonStringEnumConverter<T> inner) : JsonConverterFactoryDecorator<T>(inner) where T : struct, Enum
{
    public DefaultFallbackStringEnumConverter() : this(new JsonStringEnumConverter<T>())
    {
    }

    /// <summary>
    /// Override to choose the fallback. The default is default(T), the enum value whose underlying
    /// number is 0, even when no member declares 0.
    /// </summary>
    protected virtual T GetDefaultValue() => default;

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var baseConverter = base.CreateConverter(typeToConvert, options);
        return new EnumConverterDecorator(this, baseConverter);
    }

    private sealed class EnumConverterDecorator : JsonConverter<T>
    {
        private readonly DefaultFallbackStringEnumConverter<T> _parent;
        private readonly JsonConverter<T> _inner;

        public EnumConverterDecorator(DefaultFallbackStringEnumConverter<T> parent, JsonConverter inner)
        {
            _parent = parent ?? throw new ArgumentException(null, nameof(parent));
            // The base factory returns a non-generic JsonConverter, so the cast requires it to be
            // a JsonConverter<T> for this same T.
            _inner = inner as JsonConverter<T> ?? throw new ArgumentException(nameof(inner));
        }

        public override bool CanConvert(Type typeToConvert) => _inner.CanConvert(typeToConvert);

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            try
            {
                return _inner.Read(ref reader, typeToConvert, options);
            }
            catch (JsonException)
            {
                // Only JsonException is caught, such as an unrecognised enum name; any other
                // exception still propagates.
                return _parent.GetDefaultValue();
            }
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            _inner.Write(writer, value, options);
        }
    }
}
