/*
 * Checks the library's extension helpers for JSON, deep copy, CSV, Unix time and connection
 * strings. It also checks the custom log4net levels, config loading, and the request details that
 * CommonController reads.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using ObroLor.Core.Config;
using ObroLor.Core.Config.Model;
using ObroLor.Core.Controller;
using ObroLor.Core.Log4net;
using ObroLor.Core.Services;
using System.Net;
using System.Text;
using Xunit;

namespace Backend.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void JsonRoundTripDeepCopyAndBrokenText()
        {
            var item = new Widget { Id = 7, Name = "a" };
            Widget? back = item.ToJson().ToObject<Widget>();
            Assert.Equal("a", back!.Name);

            Widget? copy = item.DeepCopy();
            // NotSame shows DeepCopy returns a new object rather than the same reference.
            Assert.NotSame(item, copy);
            Assert.Equal((7, "a"), (copy!.Id, copy.Name));

            // Malformed JSON yields null instead of an exception.
            Assert.Null("{ broken".ToObject<Widget>());
        }

        [Fact]
        public async Task CsvHasAHeaderAndARowPerItem()
        {
            byte[] csv = await new[] { new Widget { Id = 1, Name = "a" }, new Widget { Id = 2, Name = "b" } }.ExportToCsvByteArray();
            string text = new StreamReader(new MemoryStream(csv), Encoding.UTF8).ReadToEnd();
            // Every line, the last one included, ends in CRLF, so the split leaves an empty final
            // element; the header lists the properties in declaration order.
            Assert.Equal(new[] { "Id,Name", "1,a", "2,b", "" }, text.Split("\r\n"));
        }

        [Fact]
        public void UnixTimeOfAFixedInstant()
        {
            Assert.Equal(1753955015, new DateTime(2025, 7, 31, 9, 43, 35, DateTimeKind.Utc).ToUnixTime());
        }

        [Fact]
        public void ConnectionStringOfADataBase()
        {
            var db = new DataBase { IP = "127.0.0.1", Port = 1433, DBName = "Main", UserID = "sa", Password = "pw" };
            // The port follows the address after a comma, and TrustServerCertificate is False
            // here.
            Assert.Equal("server=127.0.0.1,1433; user id=sa; password=pw; database=Main; TrustServerCertificate=False;", db.ConvertToConnectionString());
        }

        [Fact]
        public void CustomLevelsResolveByName()
        {
            // A repository named by a new GUID keeps the levels out of the default repository and
            // out of other tests.
            var repo = log4net.LogManager.CreateRepository(Guid.NewGuid().ToString());
            Log4netCustomLevel.SetCustomLevel(repo);
            Assert.Equal(Log4netCustomLevel.DB, repo.LevelMap["DB"]);
            Assert.Equal(Log4netCustomLevel.HTTP, repo.LevelMap["HTTP"]);
            Assert.Equal(Log4netCustomLevel.SOCKET, repo.LevelMap["SOCKET"]);
        }
    }

    /// <summary>
    /// ConfigService&lt;T&gt;.Config is static, so its tests and the controller's share one class.
    /// </summary>
    public class ConfigAndControllerTests
    {
        class TestController : CommonController<WebCommonConfig>
        {
            public TestController(IServiceProvider serviceProvider, IHttpContextAccessor httpContextAccessor) : base(serviceProvider, httpContextAccessor) { }

            /// <summary>
            /// GetMethodName gives the calling method's name followed by parentheses, as the assert
            /// below expects.
            /// </summary>
            public string?[] Describe() => new[] { GetClientIP(), GetRequestUrl(), GetRequestMethod(), GetMethodName() };
        }

        [Fact]
        public void OpenConfigLoadsAFileAndKeepsItWhenAFileIsMissing()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, """{ "Server": { "Address": "127.0.0.1", "Port": 5080, "IIS": true } }""");
            var service = new ConfigService<WebCommonConfig>();
            Assert.True(service.OpenConfig(path));
            WebCommonConfig? config = service.GetConfig();
            Assert.Equal(("127.0.0.1", 5080, true), (config!.Server.Address, config.Server.Port, config.Server.IIS));

            // A missing file returns false and leaves the loaded config in place: Same shows that
            // the same object still comes back.
            Assert.False(service.OpenConfig(path + ".missing"));
            Assert.Same(config, service.GetConfig());
        }

        [Fact]
        public void ControllerReadsTheRequestAndTheConfigService()
        {
            var configService = new ConfigService<WebCommonConfig>();
            // The controller resolves ConfigService<WebCommonConfig> from this provider, so it
            // gets this very instance.
            var services = new ServiceCollection().AddSingleton(configService).BuildServiceProvider();
            var context = new DefaultHttpContext();
            context.Connection.RemoteIpAddress = IPAddress.Parse("127.0.0.2");
            // With no host set, GetRequestUrl gives just the path.
            context.Request.Path = "/api/test";
            context.Request.Method = "GET";

            // The accessor is handed the context directly, so no server runs.
            var controller = new TestController(services, new HttpContextAccessor { HttpContext = context });
            Assert.Equal(new[] { "127.0.0.2", "/api/test", "GET", "Describe()" }, controller.Describe());
            Assert.Same(configService, controller._configService);
        }
    }
}
