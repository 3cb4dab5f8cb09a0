namespace Dorbeza.Models.GraphQL
{
    /// <summary>
    /// Source-generated JSON type metadata for GraphQL models.
    /// This enables AOT-compatible serialization.
    /// </summary>
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(WriteIndented = false, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Dorbeza.Models.GraphQL.GraphQLRequest<global::Dorbeza.Models.GraphQL.Unit>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Dorbeza.Models.GraphQL.GraphQLError))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Dorbeza.Models.GraphQL.GraphQLLocation))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Dorbeza.Models.GraphQL.GraphQLExtensions))]
    public partial class GraphQLJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
