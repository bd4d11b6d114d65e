// Stand-in for the sign-in server, not a real one: it keeps users and sessions in memory so that
// SolvoMex.Auth and its example run end to end on this machine. The session key comes in the
// x-solvomex-state header; sign-up answers the account token in place of sending an e-mail.
using System.Collections.Concurrent;

WebApplication app = WebApplication.Create(args);
ConcurrentDictionary<string, Account> users = new(StringComparer.OrdinalIgnoreCase);
ConcurrentDictionary<string, Account?> sessions = new();
string Key(HttpRequest request) => request.Headers["x-solvomex-state"].ToString();
Account? Bound(HttpRequest request) => sessions.TryGetValue(Key(request), out Account? account) ? account : null;
IResult Info(Account a) => Results.Json(new { createdDate = a.Created, userID = a.Id, displayName = a.DisplayName, email = a.Email, roles = 1 });

app.MapGet("session", () =>
{
    string key = Guid.NewGuid().ToString("N");
    sessions[key] = null;
    return Results.Json(key);
});
app.MapPost("signup", (SignUpBody body) =>
{
    Account account = new() { Email = body.Email, DisplayName = body.DisplayName };
    return users.TryAdd(body.Email, account) ? Results.Json(account.Token.ToString()) : Results.Text("That e-mail is already signed up.", statusCode: 409);
});
app.MapPost("password", (PasswordBody body, HttpRequest request) =>
{
    Account? account = body.AccountToken == Guid.Empty ? Bound(request) : users.Values.FirstOrDefault(a => a.Token == body.AccountToken);
    if (account is null) return Results.Text("Unknown account token.", statusCode: 400);
    account.Password = body.Password;
    return Results.Json("Password set.");
});
app.MapPost("signin", (SignInBody body, HttpRequest request) =>
{
    if (!users.TryGetValue(body.Email, out Account? account) || account.Password is null || account.Password != body.Password)
        return Results.Text("Wrong e-mail or password.", statusCode: 401);
    sessions[Key(request)] = account;
    return Info(account);
});
app.MapGet("verify", (HttpRequest request) => Bound(request) is Account account ? Info(account) : Results.Text("Not signed in.", statusCode: 401));
app.MapGet("signout", (HttpRequest request) =>
{
    sessions.TryRemove(Key(request), out _);
    return Results.Json("Signed out.");
});
app.Run();

record SignUpBody(string Email, string DisplayName);
record SignInBody(string Email, string Password);
record PasswordBody(string Password, Guid AccountToken);

class Account
{
    public Guid Id { get; } = Guid.NewGuid();
    public Guid Token { get; } = Guid.NewGuid();
    public DateTime Created { get; } = DateTime.UtcNow;
    public string Email { get; init; } = "";
    public string DisplayName { get; init; } = "";
    public string? Password { get; set; }
}
