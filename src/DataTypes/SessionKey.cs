/*
 * Session token held by SolvoMexApi; its JSON name is "data".
 */
using System.Text.Json.Serialization;

namespace SolvoMex.Auth.DataTypes;

internal class SessionKey
{
    [JsonPropertyName("data")]
    public string Key { get; set; } = string.Empty;
}
