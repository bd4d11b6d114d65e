using SolvoMex.Core.Data;
using SolvoMex.Core.DataTypes;

namespace SolvoMex.Core.Auth;

public interface IUser
{
    Guid Id { get; }
    string Name { get; }
    int Role { get; }
    Guid SessionId { get; }
}

public class User : IUser
{
    public Guid Id { get; set; }
    /// <summary>
    /// Starts empty rather than null; with Id at Guid.Empty this is the signed-out user.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public int Role { get; set; }
    public Guid SessionId { get; set; }
}

public interface IClientAuth
{
    IUser User { get; }
    bool IsLoggedIn { get; }
    ValueTask CheckLoginFromCache();
    bool IsRole(int role);
    bool EmailIsValid(string email, out string message);
    bool PasswordIsValid(string password, out string message);
    ValueTask<TResult> SignIn(string email, string password);
    ValueTask<TResult> SignUp(string email, string displayName);
    ValueTask<TResult> LogOut();
    ValueTask<TResult> UpdatePassword(string password, Guid? accountToken = null);
}

/// <summary>
/// Adds no members, yet the tests resolve it apart from IApiRequest, and it joins BaseURL to
/// relative urls.
/// </summary>
public interface ISolvoMexApi : IApiRequest
{
}
