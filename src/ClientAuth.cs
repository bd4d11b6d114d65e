/*
 * Tracks who is signed in and keeps the app's navigation state in step with it. A server session
 * token is held on the shared SolvoMexApi, which sends it with every request, and an encrypted
 * copy is kept in session state so CheckLoginFromCache can restore it later. Signing in, or a
 * successful verify call, builds a User and hands it to SetupForLoggedInUser, while LogOut resets
 * the user and blanks the stored token.
 */
using SolvoMex.Auth.DataTypes;
using SolvoMex.Auth.Constants;
using SolvoMex.Core.Auth;
using SolvoMex.Core.DataTypes;
using SolvoMex.Core.State;
using SolvoMex.Core.Extensions;
using SolvoMex.Core.Constants;
using System.Text.RegularExpressions;

namespace SolvoMex.Auth;

public class ClientAuth : IClientAuth
{
    public IUser User { get; set; } = new User();

    /// <summary>
    /// The cast means only SolvoMexApi works here; any other ISolvoMexApi throws when this is
    /// constructed.
    /// </summary>
    public ClientAuth(ISolvoMexApi apiRequest, ISessionState sessionState, IAppState appState, AuthOptions options)
    {
        ApiRequest = (SolvoMexApi)apiRequest;
        SessionState = sessionState;
        AppState = appState;
        Options = options;
    }
    /// <summary>
    /// With nothing stored, a fresh session is fetched. Otherwise the stored token is decrypted and
    /// made current, and the user is restored only when VerifySignedInUrl is set and the server
    /// answers okay.
    /// </summary>
    public async ValueTask CheckLoginFromCache()
    {
        try
        {
            string sessionKey = await SessionState.GetDataAsync<string>(AuthSessionKey);
            if (string.IsNullOrWhiteSpace(sessionKey))
            {
                await GetSession();
                return;
            }
            // Setting the token first means the verify request below carries it in its header.
            ApiRequest.CurrentSession = sessionKey.ConvertFromWebEncryptedString<SessionKey>(Options.AuthEncryptionPassword);
            if (string.IsNullOrWhiteSpace(Options.VerifySignedInUrl)) { return; }
            TResult<LoginInfo> result = await ApiRequest.GetAsync<LoginInfo>(Options.VerifySignedInUrl);
            if (!result.IsOkay)
                return;
            // A new SessionId is generated on every restore, unlike SignIn, which keeps an
            // existing one.
            User user = new()
            {
                Id = result.Result.UserId,
                Name = result.Result.DisplayName,
                Role = result.Result.Roles,
                SessionId = Guid.NewGuid(),
            };
            await SetupForLoggedInUser(user);
        }
        catch (Exception)
        {
            // Any exception thrown in the block above leads to a fresh session request.
            await GetSession();
        }
    }

    /// <summary>
    /// Requests a new token, makes it current on SolvoMexApi, then saves it encrypted; a failed
    /// request leaves the current token unchanged.
    /// </summary>
    private async ValueTask GetSession()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(Options.SessionUrl)) return;
            TResult<string> sessionKey = await ApiRequest.GetAsync<string>(Options.SessionUrl);
            if (!sessionKey.IsOkay)
            {
                Console.WriteLine("Failed to fetch session");
                return;
            }
            ApiRequest.CurrentSession = new SessionKey()
            {
                Key = sessionKey.Result,
            };
            // This runs after the token is made current, so if it throws, the new token is still
            // used but not saved.
            await SessionState.SetDataAsync(AuthSessionKey, ApiRequest.CurrentSession.ConvertToWebEncryptedString(Options.AuthEncryptionPassword));
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    public bool IsLoggedIn => User.Role > UserRoles.Guest;

    /// <summary>
    /// Guest always passes; otherwise any shared bit is enough. With Role = Admin | SiteAdmin
    /// (67108866), IsRole(Admin) gives 2 &amp; 67108866 = 2, true; IsRole(User) gives 1 &amp;
    /// 67108866 = 0, false.
    /// </summary>
    public bool IsRole(int role)
    {
        if (role == UserRoles.Guest) return true;
        if (role == User.Role) return true;
        if ((role & User.Role) != 0) return true;
        return false;
    }

    private const short MinimumPasswordLength = 10;

    /// <summary>
    /// LogOut blanks this slot, so the next restore fetches a new session.
    /// </summary>
    private const string AuthSessionKey = "auth";

    /// <summary>
    /// Needs dot-separated segments, an @, a label and at least one dot-separated trailing segment
    /// of letters and digits; a plus sign, or no dot after the @, fails.
    /// </summary>
    private static Regex ValidEmailPattern = new(@"^[A-Za-z0-9-_]{1,}(\.[A-Za-z0-9-_]{1,})*\@[A-Za-z0-9-_]{1,}(\.[A-Za-z0-9]{1,})+$", RegexOptions.Compiled | RegexOptions.Singleline);

    public bool EmailIsValid(string email, out string message)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            message = "Email is required.";
            return false;
        }
        if (!ValidEmailPattern.IsMatch(email))
        {
            message = "We do not recognize your email as a valid email address";
            return false;
        }
        message = "Email validated successfully.";
        return true;
    }

    /// <summary>
    /// Whitespace-only counts as missing; a 9-character password fails and a 10-character one
    /// passes.
    /// </summary>
    public bool PasswordIsValid(string password, out string message)
    {
        if (string.IsNullOrWhiteSpace(password))
        {
            message = "Password is required";
            return false;
        }
        if (password.Length < MinimumPasswordLength)
        {
            message = $"Passwords must be at least {MinimumPasswordLength} characters in length";
            return false;
        }
        message = "Password meets minimum requirements";
        return true;
    }

    /// <summary>
    /// A failed reply is returned as is and exceptions become an exception result, so callers never
    /// get a throw.
    /// </summary>
    public async ValueTask<TResult> SignIn(string email, string password)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(Options.SignInUrl))
                return new TResult()
                {
                    Message = "Sign-in is currently not supported in this app.",
                    Status = TResultStatus.NoAction,
                };

            SignInRequest data = new()
            {
                Email = email,
                Password = password
            };

            TResult<LoginInfo> loginInfo = await ApiRequest.PostJsonAsync<LoginInfo, SignInRequest>(Options.SignInUrl, data);

            if (!loginInfo.IsOkay)
                return loginInfo;

            // A reply without a user id deserializes to Guid.Empty and is treated as failure.
            if (loginInfo.Result.UserId == Guid.Empty)
                return TResult.Exception("Sign-in Failed");

            User user = new()
            {
                Id = loginInfo.Result.UserId,
                SessionId = User.SessionId == Guid.Empty ? Guid.NewGuid() : User.SessionId,
                Name = loginInfo.Result.DisplayName,
                Role = loginInfo.Result.Roles
            };
            await SetupForLoggedInUser(user);

            return loginInfo;
        }
        catch (Exception e)
        {
            return TResult.Exception(e.Message);
        }
    }

    /// <summary>
    /// Icon, title and flag are set before the change is triggered, so UserAuthorized listeners
    /// read the new values.
    /// </summary>
    private async ValueTask SetupForLoggedInUser(User user)
    {
        User = user;
        AppState.SetData(AppStateDataTags.NavDrawerIcon, Options.DrawerIconWhenLoggedIn);
        AppState.SetData(AppStateDataTags.NavDrawerTitle, "View Account Portal");
        AppState.SetData(AppStateDataTags.UserAuthorized, true);
        await AppState.TriggerChangeAsync(new[] { AppStateDataTags.UserAuthorized });
    }

    /// <summary>
    /// Returns the server's result unchanged and does not sign the user in.
    /// </summary>
    public async ValueTask<TResult> SignUp(string email, string displayName)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(Options.SignUpUrl))
                return new TResult()
                {
                    Message = "Sign-up is currently not supported in this app.",
                    Status = TResultStatus.NoAction,
                };
            SignUpRequest data = new()
            {
                Email = email,
                DisplayName = displayName,
            };
            return await ApiRequest.PostJsonAsync<string, SignUpRequest>(Options.SignUpUrl, data);
        }
        catch (Exception e)
        {
            return TResult.Exception(e.Message);
        }
    }

    /// <summary>
    /// Local state is cleared and announced before the server is told, and the sign-out result is
    /// ignored. The request still carries the old token, since CurrentSession is not reset here.
    /// </summary>
    public async ValueTask<TResult> LogOut()
    {
        User = new User();
        await SessionState.SetDataAsync(AuthSessionKey, "");
        AppState.SetData(AppStateDataTags.NavDrawerIcon, Options.DrawerIconWhenLoggedOut);
        AppState.SetData(AppStateDataTags.NavDrawerTitle, "Sign-In");
        AppState.SetData(AppStateDataTags.UserAuthorized, false);
        await AppState.TriggerChangeAsync(new[] { AppStateDataTags.UserAuthorized });
        if (!string.IsNullOrWhiteSpace(Options.SignOutUrl))
            await ApiRequest.GetAsync<string>(Options.SignOutUrl);
        return TResult.Success("You have successfully signed out.");
    }

    /// <summary>
    /// Applies the same length rule as PasswordIsValid; a missing accountToken is sent as
    /// Guid.Empty, and exceptions from the post are not caught.
    /// </summary>
    public async ValueTask<TResult> UpdatePassword(string password, Guid? accountToken = null)
    {
        if (string.IsNullOrWhiteSpace(Options.UpdatePasswordUrl))
            return TResult.Exception("This app is not enabled for updating passwords.");
        if (!PasswordIsValid(password, out string message))
            return TResult.Exception(message);
        SetPasswordData data = new()
        {
            Password = password,
            AccountToken = accountToken ?? Guid.Empty,
        };
        return await ApiRequest.PostJsonAsync<string, SetPasswordData>(Options.UpdatePasswordUrl, data);
    }

    private SolvoMexApi ApiRequest { get; }

    private ISessionState SessionState { get; }

    private IAppState AppState { get; }

    private AuthOptions Options { get; }
}
