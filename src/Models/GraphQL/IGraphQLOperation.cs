/*
 * Describes one GraphQL operation by its body, hash, name and kind, with JsonTypeInfo metadata for
 * its request and response types.
 */
using System.Text.Json.Serialization.Metadata;

namespace Dorbeza.Models.GraphQL;

public interface IGraphQLOperation<ResponseType, RequestType>
{
    string Body { get; }

    string Hash { get; }

    string OperationName { get; }

    OperationType OperationType { get; }

    JsonTypeInfo<GraphQLResponse<ResponseType>> ResponseTypeInfo { get; }

    /// <summary>
    /// Covers the bare request type, unlike RequestTypeInfo, which covers the GraphQLRequest
    /// wrapper.
    /// </summary>
    JsonTypeInfo<RequestType> TypeInfo { get; }
    
    JsonTypeInfo<GraphQLRequest<RequestType>> RequestTypeInfo { get; }
}

public enum OperationType
{

    Query,

    Mutation,

    Subscription
}
