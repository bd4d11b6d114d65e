/*
 * Password update body; AccountToken is Guid.Empty when none is given.
 */
namespace SolvoMex.Auth.DataTypes;

public class SetPasswordData
{
    public string Password { get; set; } = string.Empty;

    public Guid AccountToken { get; set; }
}
