/*
 * Attaches Polly policies to an HttpClient. The retry policy, added first, is outermost, and the
 * 10-second timeout sits inside it, so each attempt is timed separately. Transient HTTP errors and
 * timeouts are retried, and a circuit breaker is wrapped inside the retries.
 */
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Polly.Extensions.Http;
using Polly.Timeout;

namespace Dorbeza.Client.Linux.Helpers;

public static class CosmosHelper
{
    public static IHttpClientBuilder ApplyRetryPolicies(this IHttpClientBuilder clientBuilder)
    {
        // Opens after 2 consecutive handled failures and rejects calls for 30 seconds before
        // allowing a trial call.
        var circuitBreakerPolicy = HttpPolicyExtensions
            .HandleTransientHttpError()
            .Or<TimeoutRejectedException>()
            .CircuitBreakerAsync(2, TimeSpan.FromSeconds(30));
        
        var retryPolicy = HttpPolicyExtensions
            .HandleTransientHttpError()
            .Or<TimeoutRejectedException>()
            .WaitAndRetryAsync(3, attempt =>
                    TimeSpan.FromSeconds(Math.Pow(2, attempt-1)) +
                    TimeSpan.FromMilliseconds(Random.Shared.Next(-500, 500)))
            .WrapAsync(circuitBreakerPolicy);

        // A timeout raises TimeoutRejectedException, which both the retry policy and the breaker
        // handle.
        var timeoutPolicy = Policy.TimeoutAsync<HttpResponseMessage>(10);
        
        return clientBuilder
            .AddPolicyHandler(retryPolicy)
            .AddPolicyHandler(timeoutPolicy);
    }
}
