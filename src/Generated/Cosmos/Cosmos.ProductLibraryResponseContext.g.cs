namespace Dorbeza.Generated.Cosmos
{
  #nullable disable
  [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(WriteIndented = false)]
  [global::System.Text.Json.Serialization.JsonSerializable(typeof(LibraryDownloadInfoResponse))]
  [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Dorbeza.Models.GraphQL.GraphQLResponse<LibraryDownloadInfoResponse>))]
  public partial class LibraryDownloadInfoResponseContext : global::System.Text.Json.Serialization.JsonSerializerContext
  {
  }
}
