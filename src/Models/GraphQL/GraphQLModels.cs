/*
 * Records for a GraphQL exchange: a request with query text, operation name, typed variables and
 * an optional persisted-query hash, and a response with typed data, an error array and open-ended
 * extensions. The JsonPropertyName attributes set the JSON names, so renaming a C# property leaves
 * the wire format unchanged.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dorbeza.Models.GraphQL;

public sealed record GraphQLRequest<V>
{
	public GraphQLRequest (
		[StringSyntax("GraphQL")] string? Query = null,
		string? OperationName = null,
		V? Variables = default,
		GraphQLExtensions? Extensions = null)
	{
		this.Query = Query;
		this.OperationName = OperationName;
		this.Variables = Variables;
		this.Extensions = Extensions;
	}

	[JsonPropertyName("query")]
	[StringSyntax("GraphQL")]
	public string? Query { get; init; }

	[JsonPropertyName("operationName")]
	public string? OperationName { get; init; }

	[JsonPropertyName("variables")]
	public V? Variables { get; init; }

	[JsonPropertyName("extensions")]
	public GraphQLExtensions? Extensions { get; init; }
}

public sealed record GraphQLExtensions
{
	public GraphQLExtensions (
		GraphQLPersistedQuery? PersistedQuery = null)
	{
		this.PersistedQuery = PersistedQuery;
	}

	[JsonPropertyName("persistedQuery")]
	public GraphQLPersistedQuery? PersistedQuery { get; init; }
}

public sealed record GraphQLPersistedQuery
{
	public GraphQLPersistedQuery (
		int Version,
		string Hash)
	{
		this.Version = Version;
		this.Hash = Hash;
	}

	[JsonPropertyName("version")]
	public int Version { get; init; }

	/// <summary>
	/// Written to JSON as "sha256Hash", not "Hash".
	/// </summary>
	[JsonPropertyName("sha256Hash")]
	public string Hash { get; init; }
}

public sealed record GraphQLResponse<T>
{
	public GraphQLResponse (
		T? Data,
		GraphQLError[]? Errors,
		GraphQLResponseExtensions? Extensions)
	{
		this.Data = Data;
		this.Errors = Errors;
		this.Extensions = Extensions;
	}

	[JsonPropertyName("data")]
	public T? Data { get; init; }

	[JsonPropertyName("errors")]
	public GraphQLError[]? Errors { get; init; }

	[JsonPropertyName("extensions")]
	public GraphQLResponseExtensions? Extensions { get; init; }

	/// <summary>
	/// Returns null when Errors is null and the bare message for one error. Otherwise it returns a
	/// header plus one "- " line per error, so "a" and "b" give "Multiple errors occurred:", "- a",
	/// "- b" on separate lines. An empty array also lands here and yields only the header.
	/// </summary>
	public string? FormatError ()
	{
		if (this.Errors is null)
			return null;

		if (this.Errors.Length is 1)
			return this.Errors [0].Message;

		var error = new StringBuilder("Multiple errors occurred:");

		foreach (var err in this.Errors)
		{
			error.AppendLine();
			error.Append("- ");
			error.Append(err.Message);
		}

		return error.ToString();
	}

	/// <summary>
	/// Kept out of JSON because it is derived. A null Errors makes the lifted comparison false.
	/// </summary>
	[JsonIgnore]
	public bool HasErrors => this.Errors?.Length > 0;
}

public sealed record GraphQLResponseExtensions
{
	/// <summary>
	/// Every property of the extensions object is gathered here as raw JSON.
	/// </summary>
	[JsonExtensionData]
#pragma warning disable SA1011 // Closing square brackets should be spaced correctly
	public Dictionary<string, JsonElement>? ExtensionData { get; set; }
#pragma warning restore SA1011
}
