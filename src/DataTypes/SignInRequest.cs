/*
 * Sign-in body; the JSON names keep capitalized Email and Password.
 */
using System.Text.Json.Serialization;

namespace SolvoMex.Auth.DataTypes;

internal class SignInRequest
{
    [JsonPropertyName("Email")]
    public string Email { get; set; } = string.Empty;

    [JsonPropertyName("Password")]
    public string Password { get; set; } = string.Empty;
}
