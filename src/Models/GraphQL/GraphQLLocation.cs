/*
 * Holds the line and column of a GraphQL error location.
 */
using System.Text.Json.Serialization;

namespace Dorbeza.Models.GraphQL;

public sealed record GraphQLLocation(
    [property: JsonPropertyName("line")] int Line,
    [property: JsonPropertyName("column")] int Column);
