using Dorbeza.Models.GraphQL;
using System;
using System.Buffers;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dorbeza.Generated.Cosmos;

[System.CodeDom.Compiler.GeneratedCodeAttribute("DorbezaHub.CosmosGenerator", "1.0.0")]
public sealed class LibraryDownloadInfoQuery : IGraphQLOperation<LibraryDownloadInfoResponse, LibraryDownloadInfoArguments>
{
	public string Body { get; } = "query LibraryDownloadInfo($id: String!) { product(id: $id, productType: library) { ... on ProductLibrary { latestVersion title instruments { definitionFileInfo { fileRefreshUrl localPath md5Checksum } samplesFileInfo { fileRefreshUrl localPath md5Checksum } } } }}";

	public string Hash { get; } = "18acca1a4e07d35711ade74f0f8cb6bb1708106ea4c6ced1865ac076d3dde023";

	public string OperationName { get; } = "LibraryDownloadInfo";

	public OperationType OperationType { get; }

	public JsonTypeInfo<GraphQLResponse<LibraryDownloadInfoResponse>> ResponseTypeInfo => LibraryDownloadInfoResponseContext.Default.GraphQLResponseLibraryDownloadInfoResponse;

	public JsonTypeInfo<LibraryDownloadInfoArguments> TypeInfo => LibraryDownloadInfoArgumentsContext.Default.LibraryDownloadInfoArguments;

	public JsonTypeInfo<GraphQLRequest<LibraryDownloadInfoArguments>> RequestTypeInfo => LibraryDownloadInfoArgumentsContext.Default.GraphQLRequestLibraryDownloadInfoArguments;

	public static LibraryDownloadInfoQuery Instance { get; } = new LibraryDownloadInfoQuery();

	private LibraryDownloadInfoQuery()
	{
	}
}
