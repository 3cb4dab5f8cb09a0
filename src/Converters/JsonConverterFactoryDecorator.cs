/*
 * Forwards CanConvert and CreateConverter unchanged to a wrapped JsonConverterFactory. Subclasses
 * can then override either method to alter the result while reusing the wrapped factory. The
 * constraint limits T to enum types.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorbeza.Converters;

public class JsonConverterFactoryDecorator<T> : JsonConverterFactory where T : struct, Enum
{
    private readonly JsonConverterFactory _inner;

    public JsonConverterFactoryDecorator(JsonConverterFactory inner)
    {
        _inner = inner ?? throw new ArgumentNullException(nameof(inner));
    }

    public override bool CanConvert(Type typeToConvert)
    {
        return _inner.CanConvert(typeToConvert);
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        return _inner.CreateConverter(typeToConvert, options);
    }
}
