/*
 * Login reply with camel-case JSON names; a missing roles field yields User, and a missing id
 * yields Guid.Empty.
 */
using SolvoMex.Auth.Constants;
using System.Text.Json.Serialization;

namespace SolvoMex.Auth.DataTypes;
public class LoginInfo
{
    [JsonPropertyName("createdDate")]
    public DateTime CreatedDate { get; set; }
    [JsonPropertyName("userID")]
    public Guid UserId { get; set; }
    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; } = "User";
    [JsonPropertyName("email")]
    public string Email { get; set; } = string.Empty;
    [JsonPropertyName("roles")]
    public int Roles { get; set; } = UserRoles.User;
}
