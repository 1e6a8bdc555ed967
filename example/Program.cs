/*
 * Sets up logging, loads ExampleConfig from a JSON file beside the executable, and then serves two
 * endpoints from that config: a TCP listener that gives each connection a new ExampleSession, and
 * an ASP.NET Core host for the controllers. Listener.Init returns without blocking, so app.Run is
 * what keeps the process alive. The log is shut down on both exits, after a failed config load and
 * after the host stops.
 */
using Microsoft.AspNetCore.Mvc;
using ObroLor.Core.Communication;
using ObroLor.Core.Config;
using ObroLor.Core.Config.Model;
using ObroLor.Core.Controller;
using ObroLor.Core.Services;
using System.Net;
using System.Text;
using System.Text.Json.Serialization;

LogXnet.ReadConfig(Path.Combine(AppContext.BaseDirectory, "LogXnetConfig.json"));

var configService = new ConfigService<ExampleConfig>();
// On a failed load the program stops before either endpoint starts.
if (!configService.OpenConfig(Path.Combine(AppContext.BaseDirectory, "ExampleConfig.json")))
{
    LogXnet.Shutdown();
    return;
}
// Non-null is assumed here only because OpenConfig succeeded.
ExampleConfig config = configService.GetConfig()!;

// TCP side: one ExampleSession a connection
new Listener().Init(new IPEndPoint(IPAddress.Parse(config.Socket.Address!), config.Socket.Port), () => new ExampleSession());
LogXnet.WriteLine($"Socket listening on {config.Socket.Address}:{config.Socket.Port}", LogXLabel.SOCKET);

// HTTP side
var builder = WebApplication.CreateBuilder(args);
// The loaded instance itself is registered, so controllers read this same config.
builder.Services.AddSingleton(configService);
builder.Services.AddHttpContextAccessor();
builder.Services.AddControllers();

var app = builder.Build();
app.MapControllers();
// Blocks until the host stops.
app.Run($"http://{config.Server.Address}:{config.Server.Port}");
LogXnet.Shutdown();

/// <summary>
/// The example's config: the web server, and the socket for the TCP side.
/// </summary>
public class ExampleConfig : WebCommonConfig
{
    [JsonPropertyName("Socket")]
    public Server Socket { get; set; } = new Server();
}

/// <summary>
/// Logs each connection and each packet's length and text.
/// </summary>
public class ExampleSession : PacketSession
{
    public override void OnConnected(EndPoint endPoint)
    {
        LogXnet.WriteLine($"Connected: {endPoint}", LogXLabel.SOCKET);
    }

    public override void OnRecvPacket(ArraySegment<byte> buffer)
    {
        // The segment holds the whole packet with its header, so the text skips HeaderSize bytes;
        // Count in the log line below counts the header too.
        string text = Encoding.UTF8.GetString(buffer.Array!, buffer.Offset + HeaderSize, buffer.Count - HeaderSize);
        LogXnet.WriteLine($"Packet: {buffer.Count} bytes: {text}", LogXLabel.SOCKET);
    }
}

[ApiController]
[Route("api/[controller]")]
public class ExampleController : CommonController<ExampleConfig>
{
    public ExampleController(IServiceProvider serviceProvider, IHttpContextAccessor httpContextAccessor) : base(serviceProvider, httpContextAccessor) { }

    [HttpGet]
    public IActionResult Get()
    {
        LogXnet.WriteLine($"{GetRequestMethod()} {GetRequestUrl()} from {GetClientIP()}", LogXLabel.CONTROLLER);
        return Ok(new { ClientIP = GetClientIP(), Url = GetRequestUrl(), Method = GetRequestMethod(), MethodName = GetMethodName(), _configService.GetConfig()?.Server });
    }
}
