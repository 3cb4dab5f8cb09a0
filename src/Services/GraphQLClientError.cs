/*
 * Names the kinds of GraphQL client failure, such as a persisted query not found, no data,
 * cancellation, HTTP connection, GraphQL and JSON errors.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Mime;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

using Microsoft.Extensions.Logging;

using Dorbeza.Models;
using Dorbeza.Models.GraphQL;

namespace Dorbeza.Services;

public enum GraphQLClientError
{
    /// <summary>
    /// As the first member, this is the enum's default value.
    /// </summary>
    Unknown,
    PersistedQueryNotFound,
    NotImplemented,
    NoData,
    Canceled,
    HttpConnection,
    GraphQL,
    JSON
}
