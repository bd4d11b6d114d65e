using System.Net;
using SolvoMex.Auth.Constants;
using SolvoMex.Core.Constants;
using SolvoMex.Core.DataTypes;
using SolvoMex.Core.State;
using Xunit;

namespace SolvoMex.Auth.Tests;

public class ClientAuthTests
{
    /// <summary>
    /// A fixed id lets the sign-in test compare User.Id exactly.
    /// </summary>
    private const string Id = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
    /// <summary>
    /// roles 5 drives the IsRole expectations at the end of ValidationAndRoleRules.
    /// </summary>
    private const string UserJson = $$"""{"userID":"{{Id}}","displayName":"Ann","email":"ann@example.com","roles":5}""";

    private static TestServer Server(string path, string reply, HttpStatusCode status = HttpStatusCode.OK)
    {
        TestServer server = new();
        server.Routes[path] = _ => (status, reply);
        return server;
    }

    [Fact]
    public async Task CheckLoginFromCacheSavesTheKeyEncryptedAndRestoresIt()
    {
        TestServer server = Server("/session", "\"key-1\"");
        // Answers only when the latest request carried key-1, so a restored login must send the
        // saved key as its header.
        server.Routes["/verify"] = _ => server.Header(server.Requests.Count - 1) == "key-1" ? (HttpStatusCode.OK, UserJson) : (HttpStatusCode.Unauthorized, "");
        SessionState sessionState = new();

        await server.Build(sessionState).Auth.CheckLoginFromCache();
        string saved = await sessionState.GetDataAsync<string>("auth");
        Assert.False(string.IsNullOrEmpty(saved));
        // The key is stored encrypted, never as plain text.
        Assert.DoesNotContain("key-1", saved);

        // Shares sessionState with the first build, as a reloaded page would.
        var reloaded = server.Build(sessionState).Auth;
        await reloaded.CheckLoginFromCache();
        Assert.Equal("http://auth.test/verify", server.Requests[1].Request.RequestUri!.ToString());
        Assert.Equal("Ann", reloaded.User.Name);

        // Cannot decrypt the saved key, so it asks for a new session instead of verifying and
        // stays signed out.
        var otherPassword = server.Build(sessionState, options => options.AuthEncryptionPassword = "another").Auth;
        await otherPassword.CheckLoginFromCache();
        // A freshly made session is not verified; only the restored key is.
        Assert.Equal(["/session", "/verify", "/session"], server.Requests.Select(r => r.Request.RequestUri!.AbsolutePath));
        Assert.False(otherPassword.IsLoggedIn);
    }

    [Fact]
    public async Task SignUpPostsEmailAndDisplayNameAndReturnsTheReply()
    {
        TestServer server = Server("/signup", "\"token-1\"");
        TResult result = await server.Build().Auth.SignUp("ann@example.com", "Ann");
        // Camel-case names, email before displayName, as the Web JSON defaults write them.
        Assert.Equal("""{"email":"ann@example.com","displayName":"Ann"}""", server.Requests.Single().Body);
        Assert.Equal("token-1", Assert.IsType<TResult<string>>(result).Result);
    }

    [Fact]
    public async Task SignInSetsTheUserAndAppStateOnlyForAValidReply()
    {
        TestServer server = Server("/signin", UserJson);
        var (auth, _, appState) = server.Build();
        string seen = "";
        // Reads auth.User.Name inside the handler, so this also checks the user is set before the
        // change is announced.
        appState.OnChange += tags => seen = string.Join(",", tags) + ":" + auth.User.Name;

        Assert.True((await auth.SignIn("ann@example.com", "secret-password")).IsOkay);
        // Names stay as written here, unlike the camel-case sign-up and password bodies.
        Assert.Equal("""{"Email":"ann@example.com","Password":"secret-password"}""", server.Requests.Single().Body);
        Assert.Equal((Guid.Parse(Id), true), (auth.User.Id, auth.IsLoggedIn));
        Assert.Equal(AppStateDataTags.UserAuthorized + ":Ann", seen);
        Assert.Equal("Sign-Out", appState.GetData<string>(AppStateDataTags.NavDrawerIcon));
        Assert.Equal("View Account Portal", appState.GetData<string>(AppStateDataTags.NavDrawerTitle));
        Assert.True(appState.GetData<bool>(AppStateDataTags.UserAuthorized));

        // An empty user id in an okay reply still counts as a failed sign-in.
        var emptyId = Server("/signin", UserJson.Replace(Id, Guid.Empty.ToString())).Build().Auth;
        Assert.Equal("Sign-in Failed", (await emptyId.SignIn("ann@example.com", "secret-password")).Message);
        Assert.False(emptyId.IsLoggedIn);

        // The server's refusal text comes back as the message.
        var refused = Server("/signin", "Wrong password", HttpStatusCode.Unauthorized).Build().Auth;
        TResult wrong = await refused.SignIn("ann@example.com", "wrong-password");
        Assert.Equal((false, "Wrong password", false), (wrong.IsOkay, wrong.Message, refused.IsLoggedIn));
    }

    [Fact]
    public async Task UpdatePasswordChecksThePasswordBeforePosting()
    {
        TestServer server = Server("/password", "\"Password set\"");
        var auth = server.Build().Auth;
        Guid token = Guid.NewGuid();

        Assert.Equal("Passwords must be at least 10 characters in length", (await auth.UpdatePassword("short", token)).Message);
        // The length check fails before any request is sent.
        Assert.Empty(server.Requests);
        Assert.True((await auth.UpdatePassword("long-enough-password", token)).IsOkay);
        Assert.Equal($$"""{"password":"long-enough-password","accountToken":"{{token}}"}""", server.Requests.Single().Body);
    }

    [Fact]
    public async Task LogOutClearsTheUserAndSavedKeyThenSignsOut()
    {
        TestServer server = Server("/signin", UserJson);
        server.Routes["/session"] = _ => (HttpStatusCode.OK, "\"key-1\"");
        SessionState sessionState = new();
        var (auth, _, appState) = server.Build(sessionState);
        await auth.CheckLoginFromCache();
        await auth.SignIn("ann@example.com", "secret-password");

        Assert.True((await auth.LogOut()).IsOkay);
        Assert.Equal((Guid.Empty, false), (auth.User.Id, auth.IsLoggedIn));
        // The saved key is overwritten with "", not removed.
        Assert.Equal("", await sessionState.GetDataAsync<string>("auth"));
        Assert.Equal("Sign-In", appState.GetData<string>(AppStateDataTags.NavDrawerIcon));
        Assert.False(appState.GetData<bool>(AppStateDataTags.UserAuthorized));
        Assert.Equal("/signout", server.Requests.Last().Request.RequestUri!.AbsolutePath);
    }

    [Fact]
    public async Task ValidationAndRoleRules()
    {
        var auth = Server("/signin", UserJson).Build().Auth;
        Assert.False(auth.EmailIsValid(" ", out string message));
        Assert.Equal("Email is required.", message);
        Assert.False(auth.EmailIsValid("ann@example", out _));
        Assert.True(auth.EmailIsValid("ann.lee-smith_1@mail.example.com", out _));
        Assert.False(auth.PasswordIsValid("", out message));
        Assert.Equal("Password is required", message);
        Assert.False(auth.PasswordIsValid("123456789", out _));
        // Ten characters is the shortest length accepted; nine is refused.
        Assert.True(auth.PasswordIsValid("1234567890", out _));

        // Before sign-in the user holds the Guest role only.
        Assert.Equal((true, false, false), (auth.IsRole(UserRoles.Guest), auth.IsRole(UserRoles.User), auth.IsLoggedIn));
        await auth.SignIn("ann@example.com", "secret-password");
        Assert.Equal((true, true, false), (auth.IsRole(UserRoles.User), auth.IsRole(UserRoles.Admin | UserRoles.User), auth.IsRole(UserRoles.Admin)));
    }

    [Fact]
    public async Task BlankUrlsTurnTheirFeatureOffWithoutARequest()
    {
        TestServer server = new();
        // A blank url turns that feature off, so none of these calls sends a request.
        var auth = server.Build(setup: options => options.SignInUrl = options.SignUpUrl = options.UpdatePasswordUrl = options.SessionUrl = " ").Auth;

        Assert.Equal(TResultStatus.NoAction, (await auth.SignIn("ann@example.com", "secret-password")).Status);
        Assert.Equal(TResultStatus.NoAction, (await auth.SignUp("ann@example.com", "Ann")).Status);
        Assert.Equal("This app is not enabled for updating passwords.", (await auth.UpdatePassword("long-enough-password")).Message);
        await auth.CheckLoginFromCache();
        Assert.Empty(server.Requests);
    }
}
