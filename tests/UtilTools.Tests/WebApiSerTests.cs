/*
 * Runs a WebApiSer over a temporary www folder for each test and checks routing, static file
 * serving, root confinement and shutdown. The constructor creates the files, finds a free port,
 * starts the server and waits for IsRunning. Dispose stops the server and deletes the folder, so
 * Stop must also cope with a server that StopEndsServer has already stopped.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace UtilTools.Tests
{
    public class WebApiSerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "webapiser-" + Guid.NewGuid().ToString("N"));
        readonly HttpClient http = new HttpClient();
        readonly WebApiSer server;
        readonly int port;

        public WebApiSerTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "www", "css"));
            File.WriteAllText(Path.Combine(dir, "www", "index.html"), "<h1>home</h1>");
            File.WriteAllText(Path.Combine(dir, "www", "css", "site.css"), "body{}");
            // A file beside, not inside, the served root, used to check that ".." cannot reach it.
            File.WriteAllText(Path.Combine(dir, "x"), "outside the root");

            // A listener on port 0 is started and stopped only to learn a free port number for the
            // server.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            server = new WebApiSer("localhost", port, Path.Combine(dir, "www"));
            server.Start();
            Assert.True(SpinWait.SpinUntil(() => server.IsRunning, 5000));
            http.BaseAddress = new Uri($"http://localhost:{port}");
        }

        [Fact]
        public async Task RouteAnswers()
        {
            // RouteTable is static, so registrations outlast each test, and each test uses its own
            // path. The mixed-case path still answers a lower-case request, and the status code
            // given to ApiResponse reaches the client along with an Access-Control-Allow-Origin
            // header of *.
            WebApiSer.RouteTable.Register("/api/Echo", ctx =>
                Task.FromResult(new WebApiSer.ApiResponse(201, "application/json", "{\"q\":\"" + ctx.Request.QueryString["q"] + "\"}")));
            var response = await http.GetAsync("/api/echo?q=hi");
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("{\"q\":\"hi\"}", await response.Content.ReadAsStringAsync());
            Assert.Equal("*", Assert.Single(response.Headers.GetValues("Access-Control-Allow-Origin")));
        }

        [Fact]
        public async Task ServesStaticFiles()
        {
            // The root path serves index.html as text/html, and content types follow the file
            // extension.
            var index = await http.GetAsync("/");
            Assert.Equal("text/html", index.Content.Headers.ContentType.MediaType);
            Assert.Equal("<h1>home</h1>", await index.Content.ReadAsStringAsync());

            var css = await http.GetAsync("/css/site.css");
            Assert.Equal(HttpStatusCode.OK, css.StatusCode);
            Assert.Equal("text/css", css.Content.Headers.ContentType.MediaType);
            Assert.Equal("body{}", await css.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("/missing.html")).StatusCode);
        }

        [Fact]
        public void PathOutsideRootIsNotFound()
        {
            // Raw TCP is used because Uri would remove the ".." segment before sending.
            // Connection: close lets ReadToEnd finish when the server closes the socket.
            using (var tcp = new TcpClient("localhost", port))
            {
                var stream = tcp.GetStream();
                var request = Encoding.ASCII.GetBytes($"GET /../x HTTP/1.1\r\nHost: localhost:{port}\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                var reply = new StreamReader(stream).ReadToEnd();
                Assert.StartsWith("HTTP/1.1 404", reply);
                Assert.DoesNotContain("outside the root", reply);
            }
        }

        [Fact]
        public void StopEndsServer()
        {
            server.Stop();
            Assert.False(server.IsRunning);
        }

        [Fact]
        public void RegisteringARouteTwiceThrows()
        {
            // Paths compare without regard to case, so the second registration counts as a
            // duplicate and throws ArgumentException.
            WebApiSer.RouteTable.Register("/api/twice", ctx => Task.FromResult(new WebApiSer.ApiResponse("text/plain", "")));
            Assert.Throws<ArgumentException>(() =>
                WebApiSer.RouteTable.Register("/API/Twice", ctx => Task.FromResult(new WebApiSer.ApiResponse("text/plain", ""))));
        }

        public void Dispose()
        {
            server.Stop();
            http.Dispose();
            Directory.Delete(dir, true);
        }
    }
}
