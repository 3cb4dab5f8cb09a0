/*
 * Sends GraphQL operations over HTTP using automatic persisted queries: the first attempt carries
 * only the operation's hash, and the request is repeated with the full query text only when the
 * server answers with a PERSISTED_QUERY_NOT_FOUND error. The typed ExecuteAsync unpacks an
 * operation object into the general ExecuteAsync, which calls ExecutePersistedQueryAsync and then
 * performs the fallback POST itself. Exceptions raised inside that flow, such as network, timeout,
 * circuit-breaker and cancellation exceptions, are turned into a ValueResult carrying a
 * GraphQLClientError kind instead of propagating. PopulateHeaders adds the same Accept headers and
 * operation-name header to each request message, and HttpLogger reads that header.
 */
using System.Buffers;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

using Microsoft.Extensions.Logging;

using Dorbeza.Client.Linux;
using Dorbeza.Models.GraphQL;

using MuseHub.Core;

using Polly.CircuitBreaker;
using Polly.Timeout;

namespace Dorbeza.Services;

public sealed class GraphQLClient(ILogger<GraphQLClient> logger, IHttpClientFactory httpClientFactory) {
  readonly ILogger<GraphQLClient> _logger = logger;
  readonly IHttpClientFactory _httpClientFactory = httpClientFactory;

  /// <summary>
  /// Reads the body, hash, name, type and the three JsonTypeInfo values from the operation and
  /// forwards them. The general overload catches everything inside its own try, so this
  /// InvalidOperationException handler only sees failures thrown while those operation properties
  /// are read, such as a source-generated JSON context that cannot be initialized.
  /// </summary>
  public async ValueTask<ValueResult<ResponseType, GraphQLClientError>> ExecuteAsync<ResponseType, RequestType>(IGraphQLOperation<ResponseType, RequestType> operation, RequestType variables, CancellationToken cancellationToken = default) {
    try {
      return await ExecuteAsync(operation.Body,
          operation.Hash,
          operation.OperationName,
          operation.OperationType,
          operation.TypeInfo,
          operation.RequestTypeInfo,
          operation.ResponseTypeInfo,
          variables,
          cancellationToken);
    }
    catch (InvalidOperationException exc) {
      _logger.LogCritical(exc, "Unable to initialize JSON source generator!");
      return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.JSON, exc);
    }
  }

  public async ValueTask<ValueResult<ResponseType, GraphQLClientError>> ExecuteAsync<ResponseType, RequestType>(
    string body,
    string hash,
    string operationName,
    Dorbeza.Models.GraphQL.OperationType operationType,
    JsonTypeInfo<RequestType> typeInfo,
    JsonTypeInfo<GraphQLRequest<RequestType>> requestTypeInfo,
    JsonTypeInfo<GraphQLResponse<ResponseType>> responseTypeInfo,
    RequestType variables,
    CancellationToken cancellationToken = default) {
    try {
      // Subscriptions are rejected with NotImplemented before any HTTP work is done.
      if (operationType == Dorbeza.Models.GraphQL.OperationType.Subscription) {
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.NotImplemented, "Subscriptions are not yet supported in the Cosmos API");
      }


      // The first attempt sends a version 1 persisted-query extension with the hash and no Query
      // text. The fallback below reuses this object.
      GraphQLRequest<RequestType> persistedRequest = new() {
        OperationName = operationName,
        Variables = variables,
        Extensions = new GraphQLExtensions(PersistedQuery: new GraphQLPersistedQuery(
            Version: 1,
            Hash: hash
            ))
      };


      // The named client must carry a BaseAddress because both attempts post to it and GET URLs
      // are built from it. The exception thrown here is caught by the catch below, logged and
      // reported as Unknown.
      HttpClient httpClient = _httpClientFactory.CreateClient(nameof(GraphQLClient));
      if (httpClient.BaseAddress == null) {
        throw new InvalidOperationException("HttpClient BaseAddress is not set! This must be set for the GraphQLClient to work correctly!");
      }

      var apqResult = await ExecutePersistedQueryAsync<ResponseType, RequestType>(
        persistedRequest,
        operationType,
        typeInfo,
        requestTypeInfo,
        responseTypeInfo,
        httpClient,
        cancellationToken).ConfigureAwait(false);

      if (apqResult.IsSuccess) {
        return apqResult;
      }

      // Only PersistedQueryNotFound leads on to the fallback. Success and every other failure
      // kind, including GraphQL and connection errors, are returned as they are.
      if (apqResult.Reason != GraphQLClientError.PersistedQueryNotFound) {
        return apqResult;
      }

      // If the caller canceled during the first attempt, this throws before the second request is
      // built, and the catch below maps the exception to Canceled.
      cancellationToken.ThrowIfCancellationRequested();

      // The with expression copies the request and adds the full query text, so the retry carries
      // both the text and the persisted-query hash.
      var newRequest = persistedRequest with {
        Query = body
      };

      // The fallback is always a POST to the base address with a JSON body and requests HTTP/2,
      // whatever the operation type.
      using var httpRequest = new HttpRequestMessage(HttpMethod.Post, httpClient.BaseAddress);
      httpRequest.Content = JsonContent.Create(newRequest, requestTypeInfo);
      httpRequest.Version = new Version(2, 0);
      PopulateHeaders(httpRequest, newRequest.OperationName);

      // ResponseHeadersRead returns once the headers arrive, so the body is read by the JSON call
      // below while the using declaration keeps the response alive.
      using var response = await httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
      GraphQLResponse<ResponseType>? result = null;
      try {
        result = await response.Content.ReadFromJsonAsync(responseTypeInfo, cancellationToken).ConfigureAwait(false);
      }
      catch (Exception exc) when (exc is not OperationCanceledException) {
        _logger.LogError(exc, "JSON Parse Error: {Message}", exc.Message);
        // A parse failure on a 2xx response is a JSON error. On a non-2xx status it falls through
        // with result still null, so the check below reports a connection error instead; for
        // example, a 502 with an HTML body gives HttpConnection with the localized text plus a
        // Reason line holding the response's reason phrase.
        if (response.IsSuccessStatusCode) {
          return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.JSON, exc);
        }
      }

      if (result == null) {
        if (response.IsSuccessStatusCode) {
          return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.NoData, "No data was returned from the server.");
        }
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.HttpConnection, L.Localized("httpConnectionError") + (string.IsNullOrEmpty(response.ReasonPhrase) ? string.Empty : "\nReason: " + response.ReasonPhrase));
      }

      // Errors take precedence over data: a response that has both errors and data is still
      // returned as a GraphQL failure carrying the formatted text.
      if (result.HasErrors) {
        var formatted = result.FormatError();
        if (!string.IsNullOrEmpty(formatted)) {
          _logger.LogError("{FormattedError}", formatted);
        }
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.GraphQL, formatted);
      }

      if (result.Data == null) {
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.NoData, "No data was returned from the server.");
      }

      return result.Data;
    }
    catch (Exception exc) {
      // An AggregateException is unwrapped one level so the type checks below see its inner
      // exception.
      if (exc is AggregateException { InnerException: not null } aggregateException) {
        exc = aggregateException.InnerException;
      }
      // HTTP failures, timeouts and a broken circuit from the Polly pipeline all map to the same
      // HttpConnection kind with a localized message.
      if (exc is HttpRequestException or TimeoutException or TimeoutRejectedException or BrokenCircuitException) {
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.HttpConnection, L.Localized("httpConnectionError"));
      }
      // OperationCanceledException (and TaskCanceledException, which derives from it) is checked
      // after the timeout types because a timeout from the client may also surface as a task
      // cancellation; the order decides which error kind the caller sees.
      if (exc is OperationCanceledException) {
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.Canceled, L.Localized("cancelError"));
      }

      // Anything else, including the missing-BaseAddress exception above, is logged and returned
      // as Unknown with the exception attached.
      _logger.LogError(exc, "Unhandled exception in GraphQLClient!");
      return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.Unknown, exc);
    }
  }

  /// <summary>
  /// Performs the first, hash-only attempt and classifies its response the same way as the
  /// fallback. The one difference is that a PERSISTED_QUERY_NOT_FOUND error is reported as its own
  /// kind with no message. It catches no exceptions, so they reach the caller's catch.
  /// </summary>
  async ValueTask<ValueResult<ResponseType, GraphQLClientError>> ExecutePersistedQueryAsync<ResponseType, RequestType>(GraphQLRequest<RequestType> request, OperationType operationType, JsonTypeInfo<RequestType> variableTypeInfo, JsonTypeInfo<GraphQLRequest<RequestType>> requestTypeInfo, JsonTypeInfo<GraphQLResponse<ResponseType>> responseTypeInfo, HttpClient httpClient, CancellationToken cancellationToken) {
    // Declared outside the try so the finally can dispose whichever request message a branch
    // created.
    HttpRequestMessage? apqHttpRequest = null;
    try {
      // Only queries are sent as GET with URL parameters. Mutations are sent as POST with the JSON
      // body.
      if (operationType == OperationType.Query) {
        string serializedExtensions = JsonSerializer.Serialize(request.Extensions, GraphQLJsonContext.Default.GraphQLExtensions);

        // Variables and extensions are appended as URL-escaped JSON.
        string endpointUri = httpClient.BaseAddress + "?operationName=" + request.OperationName;
        // Null variables are left out of the URL, but the extensions parameter is always added.
        if (request.Variables != null) {
          endpointUri += "&variables=" + Uri.EscapeDataString(JsonSerializer.Serialize(request.Variables, variableTypeInfo));
        }

        endpointUri += "&extensions=" + Uri.EscapeDataString(serializedExtensions);
        // Once the built URL reaches 5000 characters, the request becomes a POST with the same
        // hash-only JSON body. For example, a 6200-character URL logs a warning and is posted
        // instead.
        if (endpointUri.Length >= 5000) {
          _logger.LogWarning("APQ GET Request would exceed 5000 characters ({ActualChars}), performing as POST instead...", endpointUri.Length);
          apqHttpRequest = new HttpRequestMessage(HttpMethod.Post, httpClient.BaseAddress);
          apqHttpRequest.Content = JsonContent.Create(request, requestTypeInfo);
        }
        else {
          apqHttpRequest = new HttpRequestMessage(HttpMethod.Get, endpointUri);
          apqHttpRequest.Version = new Version(2, 0);
        }
      }
      else {
        apqHttpRequest = new HttpRequestMessage(HttpMethod.Post, httpClient.BaseAddress);
        apqHttpRequest.Content = JsonContent.Create(request, requestTypeInfo);
      }

      PopulateHeaders(apqHttpRequest, request.OperationName);
      using var apqResponse = await httpClient.SendAsync(apqHttpRequest, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
      GraphQLResponse<ResponseType>? apqResult = null;
      try {
        apqResult = await apqResponse.Content.ReadFromJsonAsync(responseTypeInfo, cancellationToken).ConfigureAwait(false);
      }
      catch (Exception exc) when (exc is not OperationCanceledException) {
        _logger.LogError(exc, "JSON Parse Error: {Message}", exc.Message);
        if (apqResponse.IsSuccessStatusCode) {
          return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.JSON, exc);
        }
      }

      if (apqResult == null) {
        if (apqResponse.IsSuccessStatusCode) {
          return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.NoData, "No data was returned from the server.");
        }
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.HttpConnection, L.Localized("httpConnectionError") + (string.IsNullOrEmpty(apqResponse.ReasonPhrase) ? string.Empty : "\nReason: " + apqResponse.ReasonPhrase));
      }

      if (apqResult.HasErrors) {
        // Compares each error's extensions JSON text to exactly this string, so it matches only
        // when the extensions object holds that single code field written in this form. A null
        // Errors list counts as no match.
        bool isNotFound = apqResult.Errors?.Any(x => x.Extensions?.GetRawText() == "{\"code\":\"PERSISTED_QUERY_NOT_FOUND\"}") ?? false;
        if (isNotFound) {
          return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.PersistedQueryNotFound, (string?)null);
        }
        var formatted = apqResult.FormatError();
        if (!string.IsNullOrEmpty(formatted)) {
          _logger.LogError("{FormattedError}", formatted);
        }
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.GraphQL, formatted);
      }

      if (apqResult.Data == null) {
        return ValueResult<ResponseType, GraphQLClientError>.Failure(GraphQLClientError.NoData, "No data was returned from the server.");
      }

      return apqResult.Data;
    }
    finally {
      // Disposing here rather than with a using statement covers both the GET and POST branches
      // and the path where the send throws.
      apqHttpRequest?.Dispose();
    }
  }

  /// <summary>
  /// Each attempt builds a new request message and calls this once for it, so the Accept values are
  /// not duplicated. The operation name goes into the custom header only when it is non-empty.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static void PopulateHeaders(HttpRequestMessage httpRequest, string operationName) {
    httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/graphql-response+json"));
    httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
    httpRequest.Headers.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));

    if (!string.IsNullOrEmpty(operationName)) {
      httpRequest.Headers.Add("X-DalleRel-Operation", operationName);
    }
  }
}
