/*
 * Base config type: ConfigService<T> and CommonController<T> require T to inherit it, so every
 * such config has a Server section.
 */
using System.Text.Json.Serialization;
using ObroLor.Core.Config.Model;

namespace ObroLor.Core.Config
{
    /// <summary>
    /// 一般專案共用Config
    /// </summary>
    public class WebCommonConfig
    {
        [JsonPropertyName("Server")]
        public Server Server { get; set; } = new Server();
    }
}
