/*
 * Tests a WebSocket server end to end over loopback. The test picks a free port and starts the
 * server, then checks that the machine's non-loopback IPv4 addresses refuse connections. It
 * connects a client and checks session tracking, a direct send, a broadcast, and removal of the
 * session after close. The helpers bound each receive with a timeout and poll server state that
 * changes asynchronously.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using MireLio;
using Xunit;

namespace MireLio.Tests
{
    public class WebSocketServerTests
    {
        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port, and the listener is stopped before
        /// returning so the server can bind that port.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static async Task<string> Receive(ClientWebSocket client)
        {
            // Reads a single receive call into a 4096-byte buffer, which is enough for the short
            // test messages.
            byte[] buffer = new byte[4096];
            using CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // The 10-second token makes a missing message fail the test instead of hanging it.
            WebSocketReceiveResult result = await client.ReceiveAsync(buffer, timeout.Token);
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms up to 200 times, about 10 seconds, then asserts once more so that
            // a timeout fails the test.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        [Fact]
        public async Task ServerTracksTheSessionAndReachesIt()
        {
            int port = FreePort();
            MyWebSocketServer server = new MyWebSocketServer(IntPtr.Zero);
            Assert.True(server.StartWSServer(port));
            try
            {
                // only this machine reaches the server: its other addresses are refused
                foreach (IPAddress address in NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a)))
                {
                    using TcpClient outside = new TcpClient();
                    Assert.ThrowsAny<SocketException>(() => outside.Connect(address, port));
                }

                using ClientWebSocket client = new ClientWebSocket();
                await client.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), CancellationToken.None);
                // The server registers the session after the handshake, so the count is polled
                // rather than read at once.
                WaitFor(() => server.GetCurrentSessionIds().Length == 1);
                string sessionId = server.GetCurrentSessionIds().Single();
                Assert.True(server.IsCurrentSessionIdAlive(sessionId));

                server.SendMessageToSingleClient(sessionId, "{\"Func\":\"Clear\",\"Result\":\"true\"}");
                Assert.Equal("{\"Func\":\"Clear\",\"Result\":\"true\"}", await Receive(client));
                server.SendMessageToClients("to all");
                Assert.Equal("to all", await Receive(client));

                await client.CloseAsync(WebSocketCloseStatus.NormalClosure, "done", CancellationToken.None);
                // The server also handles the close asynchronously, so the test waits for it
                // before checking the list.
                WaitFor(() => !server.IsCurrentSessionIdAlive(sessionId));
                Assert.Empty(server.GetCurrentSessionIds());
            }
            finally
            {
                // Runs even when an assertion throws, so the port is released.
                server.Shutdown();
            }
        }
    }
}
