/*
 * Exercises SktClient against a TcpListener on a loopback port. Connect results and received text
 * are pushed into blocking collections from the client's event handlers, so tests wait on them
 * with a five-second timeout instead of sleeping. Dispose closes the client and stops the listener
 * after every test.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace UtilTools.Tests
{
    public class SktClientTests : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        readonly SktClient client = new SktClient();
        readonly BlockingCollection<string> received = new BlockingCollection<string>();
        readonly BlockingCollection<(bool, string, int)> connects = new BlockingCollection<(bool, string, int)>();
        int port;

        public SktClientTests()
        {
            listener.Start();
            // Port 0 lets the system pick a free port, which is read back here for the tests.
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            client.OnConnect += (ok, ip, p) => connects.Add((ok, ip, p));
        }

        Socket Connect()
        {
            client.Connect("127.0.0.1", port);
            var server = listener.AcceptSocket();
            Assert.True(connects.TryTake(out var connected, 5000));
            Assert.Equal((true, "127.0.0.1", port), connected);
            return server;
        }

        string Next()
        {
            Assert.True(received.TryTake(out var text, 5000));
            return text;
        }

        [Fact]
        public void ReceivesExactlyTheBytesSent()
        {
            byte[] got = null;
            client.OnReceive += (s, data) => { got = data; received.Add(Encoding.ASCII.GetString(data)); };
            var server = Connect();
            server.Send(Encoding.ASCII.GetBytes("hello"));
            Assert.Equal("hello", Next());
            // The array handed to OnReceive must be exactly as long as what was sent, five bytes
            // here, not the size of a receive buffer.
            Assert.Equal(5, got.Length);
        }

        [Fact]
        public void DataWaitingWhileHandlerIsBusyArrives()
        {
            client.OnReceive += (s, data) =>
            {
                received.Add(Encoding.ASCII.GetString(data));
                // The sleep keeps the handler busy while the server sends the next word, yet each
                // word must still arrive as its own message.
                Thread.Sleep(300);
            };
            var server = Connect();
            foreach (var text in new[] { "one", "two", "three" })
            {
                server.Send(Encoding.ASCII.GetBytes(text));
                Assert.Equal(text, Next());
            }
        }

        [Fact]
        public void SendReachesServer()
        {
            var server = Connect();
            client.Send(Encoding.ASCII.GetBytes("ping"));
            var buffer = new byte[16];
            server.ReceiveTimeout = 5000;
            Assert.Equal("ping", Encoding.ASCII.GetString(buffer, 0, server.Receive(buffer)));
        }

        [Fact]
        public void ServerCloseRaisesOnCloseOnce()
        {
            int closes = 0;
            client.OnClose += () => Interlocked.Increment(ref closes);
            var server = Connect();
            server.Close();
            // After the first OnClose, a short pause gives any second raise time to show; the
            // count must stay at one.
            Assert.True(SpinWait.SpinUntil(() => closes > 0, 5000));
            Thread.Sleep(200);
            Assert.Equal(1, closes);
        }

        [Fact]
        public void ServerResetRaisesOnClose()
        {
            int closes = 0;
            client.OnClose += () => Interlocked.Increment(ref closes);
            var server = Connect();
            // A zero linger timeout makes Close reset the connection instead of shutting it down
            // gracefully; the client must still raise OnClose and clear its Socket.
            server.LingerState = new LingerOption(true, 0);
            server.Close();
            Assert.True(SpinWait.SpinUntil(() => closes > 0, 5000));
            Assert.Null(client.Socket);
        }

        [Fact]
        public void ConnectToClosedPortReportsFalse()
        {
            // With the listener stopped the connect fails, and the failure must come through
            // OnConnect as false rather than as an exception.
            listener.Stop();
            client.Connect("127.0.0.1", port);
            Assert.True(connects.TryTake(out var result, 5000));
            Assert.Equal((false, "127.0.0.1", port), result);
        }

        public void Dispose()
        {
            client.Close();
            listener.Stop();
        }
    }
}
