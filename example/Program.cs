// A caller of SolvoMex.Auth: registers it as the README says and runs each job against the sign-in
// server. Arguments: [BaseURL] [e-mail] [display name] [password].
using Microsoft.Extensions.DependencyInjection;
using SolvoMex.Auth;
using SolvoMex.Auth.Constants;
using SolvoMex.Core.Auth;
using SolvoMex.Core.Constants;
using SolvoMex.Core.Data;
using SolvoMex.Core.DataTypes;
using SolvoMex.Core.State;

// Fallback address of the sign-in server, used when no BaseURL argument is given.
string baseUrl = args.ElementAtOrDefault(0) ?? "http://127.0.0.1:5080/";
// A random address lets repeated runs against the same server sign up afresh instead of reusing an
// e-mail that is already taken.
string email = args.ElementAtOrDefault(1) ?? $"user{Random.Shared.Next(1_000_000)}@example.com";
string displayName = args.ElementAtOrDefault(2) ?? "Example User";
string password = args.ElementAtOrDefault(3) ?? "example-password";
// Made once, outside Start, so the second Start sees the key the first one saved and can restore
// the login from it.
SessionState sessionState = new();

(IClientAuth, AppState) Start()
{
    AppState appState = new();
    ServiceProvider provider = new ServiceCollection()
        .AddSingleton(new HttpClient())
        .AddSingleton<IApiRequest, ApiRequest>()
        .AddSingleton<ISessionState>(sessionState)
        .AddSingleton<IAppState>(appState)
        .AddSolvoMexAuth(options =>
        {
            options.BaseURL = baseUrl;
            // Must stay the same between runs: the saved key is encrypted with it, and a different
            // password cannot restore the login.
            options.AuthEncryptionPassword = "example-encryption-password";
            options.SessionUrl = "session";
            options.VerifySignedInUrl = "verify";
            options.SignUpUrl = "signup";
            options.SignInUrl = "signin";
            options.SignOutUrl = "signout";
            options.UpdatePasswordUrl = "password";
        })
        .BuildServiceProvider();
    return (provider.GetRequiredService<IClientAuth>(), appState);
}
void Print(string job, TResult result) => Console.WriteLine($"{job}: {result.Status} {result.Message}");

(IClientAuth auth, AppState appState) = Start();
await auth.CheckLoginFromCache();
Console.WriteLine($"CheckLoginFromCache: logged in {auth.IsLoggedIn}");
TResult signUp = await auth.SignUp(email, displayName);
Print("SignUp", signUp);
// Guid.Empty when sign-up is not okay or gives no string reply; Guid.Parse throws if an okay reply
// is not a GUID.
Guid token = signUp is TResult<string> { IsOkay: true } reply ? Guid.Parse(reply.Result) : Guid.Empty;
Print("UpdatePassword", await auth.UpdatePassword(password, token));
Print("SignIn", await auth.SignIn(email, password));
Console.WriteLine($"User: {auth.User.Name} {auth.User.Id}, IsLoggedIn {auth.IsLoggedIn}, IsRole(User) {auth.IsRole(UserRoles.User)}, IsRole(Admin) {auth.IsRole(UserRoles.Admin)}");
Console.WriteLine($"App state: {appState.GetData<string>(AppStateDataTags.NavDrawerIcon)}, {appState.GetData<string>(AppStateDataTags.NavDrawerTitle)}, {appState.GetData<bool>(AppStateDataTags.UserAuthorized)}");

(IClientAuth reloaded, _) = Start();
await reloaded.CheckLoginFromCache();
Console.WriteLine($"Reload: CheckLoginFromCache logged in {reloaded.IsLoggedIn} as {reloaded.User.Name}");
Console.WriteLine($"EmailIsValid(\"\"): {auth.EmailIsValid("", out string message)} {message}");
Print("LogOut", await auth.LogOut());
Print("SignIn with a wrong password", await auth.SignIn(email, password + "-wrong"));
