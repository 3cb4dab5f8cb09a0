namespace Dorbeza.Generated.Cosmos
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(WriteIndented = false)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(LibraryDownloadInfoArguments))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Dorbeza.Models.GraphQL.GraphQLRequest<LibraryDownloadInfoArguments>))]
    public partial class LibraryDownloadInfoArgumentsContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
