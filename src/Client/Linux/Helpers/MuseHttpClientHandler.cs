/*
 * Message handler that decompresses every supported encoding and stamps each outgoing request with
 * analytics session and unified ids, plus a bearer token whenever Auth returns a non-empty one.
 */
using System.Net;
using System.Net.Http.Headers;
using Dorbeza.Client.Linux.Services;
using MuseHub.Core;

namespace Dorbeza.Client.Linux.Helpers;

public class MuseHttpClientHandler : HttpClientHandler
{
    private readonly Auth _auth;

    public MuseHttpClientHandler(Auth auth)
    {
        AutomaticDecompression = DecompressionMethods.All;
        _auth = auth;
    }
    
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {            
        // The token is read on every send, so a refreshed token applies to the next request
        // without rebuilding the client.
        var token = _auth.GetToken();
        if (!string.IsNullOrEmpty(token))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        request.Headers.Add("x-mh-rt-session_id", AnalyticsManager.Instance.Core.GetSessionId());
        request.Headers.Add("x-mh-rt-unified_id", AnalyticsManager.Instance.Core.GetUnifiedId());
        return base.SendAsync(request, cancellationToken);
    }
}
