/*
 * Checks the Http helper against a local HttpListener, and the Listener and PacketSession pair
 * over a loopback TCP connection. Serve records each request's Authorization header and body and
 * answers with JSON naming its method and path, so a test can compare what was sent with what came
 * back. The socket test writes packets split and joined across writes, checks that each arrives
 * whole and in order, and then checks that a size below the header length closes the connection.
 */
using ObroLor.Core.Communication;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Xunit;

namespace Backend.Tests
{
    public class CommunicationTests
    {
        public class Message
        {
            public string? Name { get; set; }
        }

        class TestSession : PacketSession
        {
            public readonly BlockingCollection<byte[]> Packets = new();
            public EndPoint? Remote;

            public override void OnConnected(EndPoint endPoint) => Remote = endPoint;

            public override void OnRecvPacket(ArraySegment<byte> buffer) => Packets.Add(buffer.ToArray());
        }

        /// <summary>
        /// Port 0 lets the system pick an unused port; the probe is stopped so the caller can bind
        /// that port.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Answers every request with {"name": "METHOD path"} and queues its Authorization header and body.
        /// </summary>
        static string Serve(HttpListener server, ConcurrentQueue<string> seen)
        {
            int port = FreePort();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var context = await server.GetContextAsync();
                    seen.Enqueue(context.Request.Headers["Authorization"] + " " + await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                    byte[] answer = JsonSerializer.SerializeToUtf8Bytes(new { name = $"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath}" });
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(answer);
                    context.Response.Close();
                }
            });
            return $"http://127.0.0.1:{port}";
        }

        [Fact]
        public async Task HttpPostGetAndStream()
        {
            using var server = new HttpListener();
            var seen = new ConcurrentQueue<string>();
            string url = Serve(server, seen);
            var http = new Http();

            Message? posted = await http.PostJsonAsync<Message, Message>(url + "/post", new Message { Name = "hello" }, "token");
            Assert.Equal("POST /post", posted!.Name);
            // Single shows the POST was the only request so far; the lowercase key shows the body
            // was serialized with camel-case names, and the token was sent as a Bearer header.
            Assert.Equal("Bearer token {\"name\":\"hello\"}", Assert.Single(seen));

            Message? got = await http.GetJsonAsync<Message>(url + "/get");
            Assert.Equal("GET /get", got!.Name);

            using Stream? stream = await http.GetStreamAsync(url + "/stream");
            Assert.Equal("{\"name\":\"GET /stream\"}", new StreamReader(stream!).ReadToEnd());
        }

        [Fact]
        public async Task HttpToAPortWhereNothingListensGivesNull()
        {
            // Nothing listens on the freshly released port, so the call fails and PostJsonAsync
            // returns null instead of throwing.
            Assert.Null(await new Http().PostJsonAsync<Message, Message>($"http://127.0.0.1:{FreePort()}/", new Message()));
        }

        [Fact]
        public async Task ListenerSplitsTheStreamIntoPackets()
        {
            int port = FreePort();
            var session = new TestSession();
            // The factory hands back this one instance, so the test reads the packets of its
            // single connection from it.
            new Listener().Init(new IPEndPoint(IPAddress.Loopback, port), () => session);

            // A packet is a 2-byte little-endian size that counts the header too, followed by size
            // - 2 fill bytes: Packet(1, 5) is 05 00 01 01 01, and the 300-byte packet starts 2C
            // 01.
            byte[] Packet(byte fill, int size) => new byte[] { (byte)size, (byte)(size >> 8) }.Concat(Enumerable.Repeat(fill, size - 2)).ToArray();
            byte[] first = Packet(1, 5), second = Packet(2, 3), third = Packet(3, 300);

            using var client = new TcpClient(AddressFamily.InterNetwork) { NoDelay = true };
            await client.ConnectAsync(IPAddress.Loopback, port);
            var stream = client.GetStream();
            await stream.WriteAsync(first.Concat(second).ToArray());
            // The third packet's first byte goes alone, with NoDelay set and a pause after it, so
            // the server holds half a header until the rest arrives.
            await stream.WriteAsync(third.AsMemory(0, 1));
            await Task.Delay(200);
            await stream.WriteAsync(third.AsMemory(1));

            foreach (var expected in new[] { first, second, third })
            {
                // The expected array includes the header, so OnRecvPacket is given each whole
                // packet.
                Assert.True(session.Packets.TryTake(out byte[]? packet, 5000));
                Assert.Equal(expected, packet);
            }
            Assert.Equal(client.Client.LocalEndPoint, session.Remote);

            // A size smaller than the header closes the connection
            await stream.WriteAsync(new byte[] { 0, 0 });
            // A read of 0 bytes means the server closed the connection; WaitAsync limits the wait
            // to five seconds.
            Assert.Equal(0, await stream.ReadAsync(new byte[1]).AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }
}
