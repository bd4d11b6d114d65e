/*
 * Bit-flag roles; 2 << 25 equals 1 << 26, so non-zero roles share no bits.
 */
namespace SolvoMex.Auth.Constants;

public static class UserRoles
{
    /// <summary>User is not logged in</summary>
    public const int Guest = 0;
    public const int User = 1;
    public const int Admin = 2;
    public const int SiteAdmin = 2 << 25;
    public const int Developer = 2 << 26;
}
