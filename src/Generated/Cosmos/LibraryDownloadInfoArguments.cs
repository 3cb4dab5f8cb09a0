using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using Dorbeza.Models.GraphQL;

namespace Dorbeza.Generated.Cosmos;

/// <summary>
/// Arguments for query: LibraryDownloadInfo
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("DorbezaHub.CosmosGenerator", "1.0.0")]
public sealed record LibraryDownloadInfoArguments([property: JsonPropertyName("id")] string Id);
