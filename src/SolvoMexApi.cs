/*
 * Wraps an IApiRequest so each call has a relative URL prefixed with BaseURL and carries an
 * x-solvomex-state header set to the current session key. Apart from that, each method forwards
 * its arguments and returns the inner call's result. ClientAuth sets CurrentSession, and because
 * the header is rebuilt per call, later requests pick up the new key.
 */
using SolvoMex.Auth.DataTypes;
using SolvoMex.Core.Auth;
using SolvoMex.Core.Data;
using SolvoMex.Core.DataTypes;

namespace SolvoMex.Auth;

public class SolvoMexApi : ISolvoMexApi
{
    public SolvoMexApi(IApiRequest apiRequest, AuthOptions options)
    {
        Api = apiRequest;
        Options = options;
    }
    /// <summary>
    /// Starts with an empty Key, so requests made before any session send an empty state header.
    /// </summary>
    internal SessionKey CurrentSession { get; set; } = new();
    public ValueTask<TResult> GetAsync(string url, bool isCacheable = false, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
         => Api.GetAsync(SetBase(url), isCacheable, MergeApiHeaders(headers), cancellationToken);
    public ValueTask<TResult<TResponse>> GetAsync<TResponse>(string url, bool isCacheable = false, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => Api.GetAsync<TResponse>(SetBase(url), isCacheable, MergeApiHeaders(headers), cancellationToken);
    public ValueTask<TResult<TResponse>> PostJsonAsync<TResponse, TInput>(string url, TInput postData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => Api.PostJsonAsync<TResponse, TInput>(SetBase(url), postData, MergeApiHeaders(headers), cancellationToken);
    public ValueTask<TResult> PostJsonAsync<TInput>(string url, TInput postData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => Api.PostJsonAsync<TInput>(SetBase(url), postData, MergeApiHeaders(headers), cancellationToken);
    public ValueTask<TResult<TResponse>> PutJsonAsync<TResponse, TInput>(string url, TInput putData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => Api.PutJsonAsync<TResponse, TInput>(SetBase(url), putData, MergeApiHeaders(headers), cancellationToken);
    public ValueTask<TResult> PutJsonAsync<TInput>(string url, TInput putData = default!, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => Api.PutJsonAsync<TInput>(SetBase(url), putData, MergeApiHeaders(headers), cancellationToken);
    public ValueTask<TResult<TResponse>> DeleteAsync<TResponse>(string url, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => Api.DeleteAsync<TResponse>(SetBase(url), MergeApiHeaders(headers), cancellationToken);
    public ValueTask<TResult> DeleteAsync(string url, IDictionary<string, string>? headers = null, CancellationToken cancellationToken = default)
        => Api.DeleteAsync(SetBase(url), MergeApiHeaders(headers), cancellationToken);
    /// <summary>
    /// Built fresh on each read, so it reflects CurrentSession.Key at call time.
    /// </summary>
    private IDictionary<string,string> GetApiHeaders => new Dictionary<string, string>
    {
        {  "x-solvomex-state", CurrentSession.Key }
    };
    /// <summary>
    /// Any URL starting with "http", including "https", passes unchanged; anything else is appended
    /// to BaseURL with no separator added, so BaseURL must end in a slash for a path like
    /// "auth/signin" to join correctly.
    /// </summary>
    private string SetBase(string url)
    {
        if (url.StartsWith("http"))
            return url;
        return Options.BaseURL + url;
    }

    /// <summary>
    /// With no caller headers, only the state header is sent. Otherwise defaults are copied first
    /// and caller entries second, so a caller key named exactly x-solvomex-state overrides the
    /// session key; the default comparer is case-sensitive, so a differently cased name is sent
    /// alongside it.
    /// </summary>
    private IDictionary<string, string> MergeApiHeaders(IDictionary<string, string>? input)
    {
        if (input == null) return GetApiHeaders;
        Dictionary<string,string> combined = new();
        foreach(string key in GetApiHeaders.Keys)
        {
            combined[key] = GetApiHeaders[key];
        }
        foreach(string key in input.Keys)
        {
            combined[key] = input[key];
        }
        return combined;
    }
    private IApiRequest Api { get; }

    private AuthOptions Options { get; }
}
