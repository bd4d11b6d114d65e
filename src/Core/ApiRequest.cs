using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using SolvoMex.Core.DataTypes;

namespace SolvoMex.Core.Data;

public interface IApiRequest
{
    ValueTask<TResult> GetAsync(string url, bool isCacheable = false, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    ValueTask<TResult<TResponse>> GetAsync<TResponse>(string url, bool isCacheable = false, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    ValueTask<TResult<TResponse>> PostJsonAsync<TResponse, TInput>(string url, TInput postData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    ValueTask<TResult> PostJsonAsync<TInput>(string url, TInput postData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    ValueTask<TResult<TResponse>> PutJsonAsync<TResponse, TInput>(string url, TInput putData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    ValueTask<TResult> PutJsonAsync<TInput>(string url, TInput putData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    ValueTask<TResult<TResponse>> DeleteAsync<TResponse>(string url, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
    ValueTask<TResult> DeleteAsync(string url, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default);
}

/// <summary>
/// Sends JSON with the web defaults over the given HttpClient. A 2xx reply is okay, its JSON read
/// into Result; any other reply or a failed call is a not-okay result, never a throw.
/// </summary>
public class ApiRequest : IApiRequest
{
    /// <summary>
    /// Web defaults write camel-case names, so Name goes out as "name", and read names
    /// case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Keyed by url alone, so headers play no part in a hit; entries are never removed while this
    /// instance lives.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> cache = new();

    /// <summary>
    /// A relative url needs the client's BaseAddress; without one the send throws and comes back as
    /// a not-okay result.
    /// </summary>
    public ApiRequest(HttpClient client)
    {
        Client = client;
    }

    /// <summary>
    /// Never reads JSON: the reply text is only the Message.
    /// </summary>
    public async ValueTask<TResult> GetAsync(string url, bool isCacheable = false, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => await SendAsync<string>(HttpMethod.Get, url, null, headers, isCacheable, false, cancellationToken);

    public ValueTask<TResult<TResponse>> GetAsync<TResponse>(string url, bool isCacheable = false, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => SendAsync<TResponse>(HttpMethod.Get, url, null, headers, isCacheable, true, cancellationToken);

    public ValueTask<TResult<TResponse>> PostJsonAsync<TResponse, TInput>(string url, TInput postData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => SendAsync<TResponse>(HttpMethod.Post, url, JsonContent.Create(postData, options: JsonOptions), headers, false, true, cancellationToken);

    public async ValueTask<TResult> PostJsonAsync<TInput>(string url, TInput postData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => await SendAsync<string>(HttpMethod.Post, url, JsonContent.Create(postData, options: JsonOptions), headers, false, false, cancellationToken);

    public ValueTask<TResult<TResponse>> PutJsonAsync<TResponse, TInput>(string url, TInput putData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => SendAsync<TResponse>(HttpMethod.Put, url, JsonContent.Create(putData, options: JsonOptions), headers, false, true, cancellationToken);

    public async ValueTask<TResult> PutJsonAsync<TInput>(string url, TInput putData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => await SendAsync<string>(HttpMethod.Put, url, JsonContent.Create(putData, options: JsonOptions), headers, false, false, cancellationToken);

    public ValueTask<TResult<TResponse>> DeleteAsync<TResponse>(string url, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => SendAsync<TResponse>(HttpMethod.Delete, url, null, headers, false, true, cancellationToken);

    public async ValueTask<TResult> DeleteAsync(string url, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => await SendAsync<string>(HttpMethod.Delete, url, null, headers, false, false, cancellationToken);

    /// <summary>
    /// The reply's text is the Message; with readJson it is also read into Result. Only a GET
    /// marked cacheable is answered from memory once it has succeeded.
    /// </summary>
    private async ValueTask<TResult<TResponse>> SendAsync<TResponse>(HttpMethod method, string url, HttpContent? content, IDictionary<string, string>? headers, bool isCacheable, bool readJson, CancellationToken cancellationToken)
    {
        try
        {
            // A cache hit skips the request entirely and fills text from memory.
            if (!isCacheable || !cache.TryGetValue(url, out string? text))
            {
                using HttpRequestMessage request = new(method, url) { Content = content };
                foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using HttpResponseMessage response = await Client.SendAsync(request, cancellationToken);
                // Read before the status check so that a failing reply's own text becomes the
                // Message.
                text = await response.Content.ReadAsStringAsync(cancellationToken);
                if (!response.IsSuccessStatusCode)
                    return new() { Status = TResultStatus.Exception, Message = text.Length > 0 ? text : $"{(int)response.StatusCode} {response.ReasonPhrase}" };
                // Reached only on success, so a failed reply is never cached and the next call
                // tries again.
                if (isCacheable)
                    cache[url] = text;
            }
            TResult<TResponse> result = new() { Status = TResultStatus.Success, Message = text };
            // An empty okay body leaves Result at its default, such as 0 or null.
            if (readJson && text.Length > 0)
                result.Result = JsonSerializer.Deserialize<TResponse>(text, JsonOptions)!;
            return result;
        }
        catch (Exception e)
        {
            // Catches everything, cancellation too, so callers must check Status rather than wait
            // for an exception.
            return new() { Status = TResultStatus.Exception, Message = e.Message };
        }
    }

    private HttpClient Client { get; }
}
