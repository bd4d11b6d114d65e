/*
 * Settings shared by ClientAuth and SolvoMexApi: the base for relative URLs, the drawer icon for
 * each login state, the key for encrypting the stored session, and the endpoint paths.
 */
namespace SolvoMex.Auth;
public class AuthOptions
{
    public string BaseURL { get; set; } = string.Empty;
    public string DrawerIconWhenLoggedIn { get; set; } = "Sign-Out";
    public string DrawerIconWhenLoggedOut { get; set; } = "Sign-In";
    public string AuthEncryptionPassword { get; set; } = "REPLACE_WITH_AUTH_ENCRYPTION_PASSWORD";
    public string ApiEncryptionPassword { get; set; } = string.Empty;
    /// <summary>
    /// ClientAuth checks each of these endpoints and skips or refuses the matching operation when
    /// it is left empty.
    /// </summary>
    public string SessionUrl { get; set; } = string.Empty;
    public string VerifySignedInUrl { get; set; } = string.Empty;
    public string SignUpUrl { get; set; } = string.Empty;
    public string SignInUrl { get; set; } = string.Empty;
    public string SignOutUrl { get; set; } = string.Empty;
    public string UpdatePasswordUrl { get; set; } = string.Empty;
}
