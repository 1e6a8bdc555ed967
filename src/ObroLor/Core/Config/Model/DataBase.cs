/*
 * Holds one database entry. DBUtils.ConvertToConnectionString builds the connection string from
 * IP, Port, DBName, UserID and Password, and DbContextProvider keys entries by DBName.
 */
using System.Text.Json.Serialization;

namespace ObroLor.Core.Config.Model
{
	public class DataBase
	{
        [JsonPropertyName("IP")]
        public string? IP { get; set; }

        /// <summary>
        /// Becomes 0 when the key is absent.
        /// </summary>
        [JsonPropertyName("Port")]
        public int Port { get; set; }

        [JsonPropertyName("DBName")]
        public string? DBName { get; set; }

        [JsonPropertyName("DBID")]
        public int DBID { get; set; }

        [JsonPropertyName("DBContext")]
        public string? DBContext { get; set; }

        [JsonPropertyName("UserID")]
        public string? UserID { get; set; }

        [JsonPropertyName("Password")]
        public string? Password { get; set; }
    }
}
