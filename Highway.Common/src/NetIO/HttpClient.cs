/*
 * Wraps a System.Net.Http.HttpClient with a two-second timeout so that a failed or timed-out GET
 * returns null instead of throwing. Get builds the request with optional headers, and Handle
 * awaits it, logging the URL and turning HttpRequestException or TaskCanceledException into null.
 * Dispose releases the inner client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Highway.Common.NetIO;

public class HttpClient : IHttpClient
{
    private readonly ILogger<HttpClient> _logger;
    private readonly System.Net.Http.HttpClient _httpClient;

    public HttpClient(ILogger<HttpClient> logger)
    {
        _logger = logger;
        // When a request exceeds this two-second timeout it raises TaskCanceledException, which
        // Handle turns into null.
        _httpClient = new System.Net.Http.HttpClient
        {
            Timeout = TimeSpan.FromSeconds(2)
        };
    }

    private async Task<System.Net.Http.HttpResponseMessage?> Handle(Task<System.Net.Http.HttpResponseMessage> response, Uri url)
    {
        try
        {
            _logger.LogDebug("HTTP client request: {url}", url);
            return await response;
        }
        catch (System.Net.Http.HttpRequestException exception)
        {
            _logger.LogInformation("{Url} request failed: {error}", url, exception);
            return null;
        }
        catch (TaskCanceledException exception)
        {
            _logger.LogInformation("{Url} request canceled: {error}", url, exception);
            return null;
        }
    }

    public async Task<System.Net.Http.HttpResponseMessage?> Get(Uri url, IDictionary<string,string>? headers = null)
    {
        var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, url);
        // A null headers argument is treated as an empty set.
        foreach (var (key, value) in (headers ?? new Dictionary<string,string>()))
        {
            // If Add rejects a header it throws here, before Handle runs, so that exception
            // reaches the caller instead of becoming null.
            request.Headers.Add(key, value);
        }
        return await Handle(_httpClient.SendAsync(request), url);
    }

    public void Dispose()
    {
        _httpClient.Dispose();
    }
}
