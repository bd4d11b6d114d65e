using System.Net;
using Microsoft.Extensions.DependencyInjection;
using SolvoMex.Auth;
using SolvoMex.Core.Auth;
using SolvoMex.Core.Data;
using SolvoMex.Core.State;

namespace SolvoMex.Auth.Tests;

/// <summary>
/// Answers as the sign-in server would, by path, and records each request with its body.
/// </summary>
public class TestServer : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = new();
    public Dictionary<string, Func<HttpRequestMessage, (HttpStatusCode, string)>> Routes { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Read now because the caller disposes the request and its content once the call returns.
        string body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        Requests.Add((request, body));
        (HttpStatusCode status, string text) = Routes.TryGetValue(request.RequestUri!.AbsolutePath, out var route) ? route(request) : (HttpStatusCode.NotFound, "");
        return new HttpResponseMessage(status) { Content = new StringContent(text) };
    }

    /// <summary>
    /// Throws when the header is missing; several values come back joined by commas.
    /// </summary>
    public string Header(int index) => string.Join(",", Requests[index].Request.Headers.GetValues("x-solvomex-state"));

    /// <summary>The caller's wiring.</summary>
    public (IClientAuth Auth, ISolvoMexApi Api, AppState AppState) Build(ISessionState? sessionState = null, Action<AuthOptions>? setup = null)
    {
        AppState appState = new();
        ServiceProvider provider = new ServiceCollection()
            .AddSingleton(new HttpClient(this))
            .AddSingleton<IApiRequest, ApiRequest>()
            .AddSingleton(sessionState ?? new SessionState())
            .AddSingleton<IAppState>(appState)
            .AddSolvoMexAuth(options =>
            {
                options.BaseURL = "http://auth.test/";
                options.AuthEncryptionPassword = "test-password";
                options.SessionUrl = "session";
                options.VerifySignedInUrl = "verify";
                options.SignUpUrl = "signup";
                options.SignInUrl = "signin";
                options.SignOutUrl = "signout";
                options.UpdatePasswordUrl = "password";
                // Runs after the defaults, so a test can override any of them.
                setup?.Invoke(options);
            })
            .BuildServiceProvider();
        // Each call builds a new provider, so auth, api and app state are new each time.
        return (provider.GetRequiredService<IClientAuth>(), provider.GetRequiredService<ISolvoMexApi>(), appState);
    }
}
