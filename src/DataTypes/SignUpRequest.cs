/*
 * Sign-up body with email and display name, posted by SignUp.
 */
namespace SolvoMex.Auth.DataTypes;

internal class SignUpRequest
{
    public string Email { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
}
