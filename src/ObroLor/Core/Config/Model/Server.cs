/*
 * Listening settings read from JSON. A missing Port becomes 0, and a missing IIS flag stays false.
 */
using System.Text.Json.Serialization;

namespace ObroLor.Core.Config.Model
{
    public class Server
    {
        [JsonPropertyName("Address")]
        public string? Address { get; set; }

        [JsonPropertyName("Port")]
        public int Port { get; set; }

        [JsonPropertyName("IIS")]
        public bool IIS { get; set; } = false;
    }
}
