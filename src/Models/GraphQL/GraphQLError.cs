/*
 * Holds one error entry from a GraphQL response. The path and extensions are kept as raw JSON
 * elements rather than typed values.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorbeza.Models.GraphQL;

public sealed record GraphQLError(
    [property: JsonPropertyName("message")] string Message,
    [property: JsonPropertyName("locations")] GraphQLLocation[]? Locations = null,
    [property: JsonPropertyName("path")] JsonElement? Path = null,
    [property: JsonPropertyName("extensions")] JsonElement? Extensions = null);
