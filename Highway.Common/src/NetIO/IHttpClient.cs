/*
 * Declares an HTTP GET that takes a URI and optional request headers.
 */
namespace Highway.Common.NetIO;

using System.Net.Http;

public interface IHttpClient
{
    Task<HttpResponseMessage> Get(Uri url, IDictionary<string, string>? headers = null);
}
