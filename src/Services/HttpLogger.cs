/*
 * Writes one log line when each outgoing HTTP request starts and one when it stops or fails,
 * labelled with the GraphQL operation name taken from the custom header that GraphQLClient sets.
 * LogRequestStart returns a RequestContext holding that name, and the stop and failure callbacks
 * use it to choose between messages with or without the operation. Requests for
 * AnalyticsTrackEvent get a null context, so none of the three callbacks log them.
 */
using System.Linq;

using Microsoft.Extensions.Http.Logging;
using Microsoft.Extensions.Logging;

namespace Dorbeza.Services;

public class HttpLogger : IHttpClientLogger {
  readonly ILogger<HttpLogger> _logger;

  public HttpLogger(ILogger<HttpLogger> logger) {
    _logger = logger ?? throw new ArgumentNullException(nameof(logger));
  }

  public object LogRequestStart(HttpRequestMessage request) {
    string? operationName = null;
    // If the header was added more than once, only its first value is used.
    if (request.Headers.TryGetValues("X-DalleRel-Operation", out var values)) {
      operationName = values.ElementAt(0);
    }

    // Ignore analytics event tracking events - too chatty
    if (string.Equals(operationName, "AnalyticsTrackEvent", StringComparison.OrdinalIgnoreCase)) {
      // Returning null makes the later RequestContext checks fail, so stop and failure logging are
      // skipped for these requests as well.
      return null!;
    }

    if (string.IsNullOrEmpty(operationName)) {
      // The host is logged as scheme and server, and the path includes its query string, so GET
      // requests from GraphQLClient show their URL parameters.
      _logger.LogInformation("Sending '{Request.Method}' to '{Request.Host}{Request.Path}'", request.Method, request.RequestUri?.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped), request.RequestUri!.PathAndQuery);
    }
    else {
      _logger.LogInformation("Sending operation '{OperationName}' via '{Request.Method}' to '{Request.Host}{Request.Path}'", operationName, request.Method, request.RequestUri?.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped), request.RequestUri!.PathAndQuery);
    }

    return new RequestContext(operationName);
  }

  public void LogRequestStop(object context, HttpRequestMessage request, HttpResponseMessage response, TimeSpan elapsed) {
    // Logging ends here for any context not created by LogRequestStart, including the null
    // returned for analytics events.
    if (context is not RequestContext requestContext) {
      return;
    }

    if (string.IsNullOrEmpty(requestContext.OperationName)) {
      // Elapsed time is formatted with one decimal place, so 123.456 ms is logged as 123.5.
      _logger.LogInformation("Received '{Response.StatusCodeInt} {Response.StatusCodeString}' after {Response.ElapsedMilliseconds}ms", (int)response.StatusCode, response.StatusCode, elapsed.TotalMilliseconds.ToString("F1"));
    }
    else {
      _logger.LogInformation("Operation '{OperationName}' received '{Response.StatusCodeInt} {Response.StatusCodeString}' after {Response.ElapsedMilliseconds}ms", requestContext.OperationName, (int)response.StatusCode, response.StatusCode, elapsed.TotalMilliseconds.ToString("F1"));
    }
  }

  public void LogRequestFailed(object context, HttpRequestMessage request, HttpResponseMessage response, Exception exception, TimeSpan elapsed) {
    if (context is not RequestContext requestContext) {
      return;
    }

    if (string.IsNullOrEmpty(requestContext.OperationName)) {
      // The exception is attached to the error entry, and the response argument is not used.
      _logger.LogError(exception, "Request towards '{Request.Host}{Request.Path}' failed after {Response.ElapsedMilliseconds}ms", request.RequestUri?.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped), request.RequestUri!.PathAndQuery, elapsed.TotalMilliseconds.ToString("F1"));
    }
    else {
      _logger.LogError(exception, "Operation '{OperationName}' request towards '{Request.Host}{Request.Path}' failed after {Response.ElapsedMilliseconds}ms", requestContext.OperationName, request.RequestUri?.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped), request.RequestUri!.PathAndQuery, elapsed.TotalMilliseconds.ToString("F1"));
    }
  }

  /// <summary>
  /// Carries the operation name from LogRequestStart to the stop and failure callbacks.
  /// </summary>
  private sealed record RequestContext(string? OperationName = null);
}
