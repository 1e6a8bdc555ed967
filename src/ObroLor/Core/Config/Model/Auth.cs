/*
 * Token issuing settings bound from matching JSON keys. Every property is nullable, so a missing
 * key stays null, and the expiry values cannot be negative.
 */
using System.Text.Json.Serialization;

namespace ObroLor.Core.Config.Model
{
    public class Auth
    {
        [JsonPropertyName("issuer")]
        public string? issuer { get; set; }

        [JsonPropertyName("audience")]
        public string? audience { get; set; }

        [JsonPropertyName("accessTokenSecret")]
        public string? accessTokenSecret { get; set; }

        [JsonPropertyName("accessTokenExpires")]
        public uint? accessTokenExpires { get; set; }

        [JsonPropertyName("refreshTokenSecret")]
        public string? refreshTokenSecret { get; set; }

        [JsonPropertyName("refreshTokenExpires")]
        public uint? refreshTokenExpires { get; set; }
    }
}
