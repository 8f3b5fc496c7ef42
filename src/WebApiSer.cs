/*
 * Small HTTP server built on HttpListener. Start launches the listener on a new thread; one accept
 * loop queues each incoming context and releases a semaphore, and five worker loops take contexts
 * from the queue. A request for /favicon.ico, or for any path with no handler in the shared
 * RouteTable, is served as a file from the web root. A path that has a handler gets that handler's
 * ApiResponse written back as UTF-8 with CORS headers. Failures produce a 500 when nothing was
 * written yet, and every response is closed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UtilTools
{
    /// <summary>
    /// The signature that RouteTable stores and HandleRequestAsync awaits to produce the response
    /// for a registered path.
    /// </summary>
    public delegate Task<WebApiSer.ApiResponse> ApiHandlerDelegate(HttpListenerContext context);
    public delegate Task<WebApiSer.ApiResponse> ApiRequestHandler(HttpListenerContext context);

    public partial class WebApiSer
    {
        private int port;//监听端口

        /// <summary>
        /// Set by Start's thread after the workers are launched, so it can still be false right
        /// after Start returns.
        /// </summary>
        public bool IsRunning = false;//是否启动了监听；

        private readonly string Ip;
        private string WebRoot;
        //核心线程, 总是维持指定数量
        private readonly int CorePoolSize;
        //最大线程数, CorePoolSize + 此数值 不会超过 .NET线程池IO线程数
        private readonly int MaxPoolSize;
        private HttpListener Listener;
        private SemaphoreSlim Semaphore;
        private CancellationTokenSource Cts;
        /// <summary>
        /// Kept in step with Semaphore: each context enqueued is followed by exactly one Release.
        /// </summary>
        private ConcurrentQueue<HttpListenerContext> Queue;
        public static event ApiRequestHandler ApiHandleAsync;//定义委托事件

        public WebApiSer()
        {
            Initialize("http://*", 8080);
        }

        public WebApiSer(int port)
        {
            Initialize("http://*", port);
        }

        public WebApiSer(string Ip, int port, string root = "wwwroot") {
            try {
                if (Ip != "localhost") {
                    Uri uri = new Uri($"http://{Ip}");
                    if (Uri.CheckHostName(uri.Host) == UriHostNameType.IPv4) {
                        Initialize($"http://{Ip}", port, root);
                    }
                    else {
                        throw new Exception("非法IP地址");
                    }
                }
                else {
                    Initialize($"http://{Ip}", port, root);
                }
            }
            catch {
                Initialize("http://*", port, root);
            }
        }

        private void Initialize(string prefixes, int port, string root = "wwwroot")
        {
            this.port = port;
            this.WebRoot = root;

            this.Listener = new HttpListener();
            this.Listener.Prefixes.Add(prefixes + ":" + port + "/");

            // Starts at 0 so the workers wait until the first request is queued.
            this.Semaphore = new SemaphoreSlim(0);
            this.Cts = new CancellationTokenSource();
            this.Queue = new ConcurrentQueue<HttpListenerContext>();
        }

        public void Start()
        {
            // Runs on its own thread, so an exception from Listener.Start only leaves IsRunning
            // false and is not passed to the caller.
            new Thread(() =>
            {
                try
                {
                    Listener.Start();
                    Task.Factory.StartNew(AcceptWorkerThreadAsync);

                    // Five worker loops share one queue, so at most five requests are handled at
                    // once.
                    for (var i = 0; i < 5; i++)
                    {
                        Task.Run(WorkerThreadAsync);
                    }

                    IsRunning = true;

                    Console.WriteLine($"WebApi server running on {port} ...");
                }
                catch
                {
                    IsRunning = false;
                }
            }).Start();
        }
        private async Task AcceptWorkerThreadAsync()
        {
            while (!Cts.IsCancellationRequested && Listener.IsListening)
            {
                Queue.Enqueue(await Listener.GetContextAsync());
                // One Release per queued context wakes one waiting worker.
                Semaphore.Release();
            }
        }
        private async Task WorkerThreadAsync()
        {
            for (; ; )
            {
                // A woken worker drains every queued context, so it can handle requests that other
                // Releases were for; those workers then find the queue empty and wait again.
                await Semaphore.WaitAsync();
                while (Queue.TryDequeue(out var ctx))
                {
                    await HandleRequestAsync(ctx);
                }
            }
        }

        private async Task HandleRequestAsync(HttpListenerContext context)
        {
            // Records that a body has been written, so the catch block does not try to set a 500
            // status after that.
            bool IsResponsed = false;
            try
            {
                var reqpath = context.Request.Url.LocalPath;
                // The favicon is always served from the web root, even if a route is registered
                // for that path.
                if (reqpath.ToLower() == "/favicon.ico")
                {
                    await HandleStaticFile(context);
                    IsResponsed = true;
                }
                else
                {
                    // The path lookup ignores case; only the URL's LocalPath is used, so the query
                    // string does not affect the match.
                    if (RouteTable.TryGetHandler(reqpath, out var handlerDelegate))//这里同时兼容了普通路径则跳转到首页，如果存在路由映射表则直接调用函数返回结果的功能。
                    {
                        var response = await handlerDelegate(context);
                        context.Response.StatusCode = response.StatusCode;
                        context.Response.ContentType = response.ContentType;
                        context.Response.Headers.Set("Access-Control-Allow-Origin", "*");//设置允许跨域的网站
                        context.Response.Headers.Set("Access-Control-Allow-Methods", "POST, PUT, DELETE, GET, OPTIONS");//设置支持的HTTP方法
                        // A null Content is sent as an empty body with Content-Length 0.
                        var buffer = Encoding.UTF8.GetBytes(response.Content ?? "");
                        context.Response.ContentLength64 = buffer.Length;
                        context.Response.ContentEncoding = Encoding.UTF8;
                        var output = context.Response.OutputStream;
                        output.Write(buffer, 0, buffer.Length);
                        IsResponsed = true;
                    }

                    // Any path without a handler falls through to the static file lookup.
                    if (!IsResponsed)
                    {
                        await HandleStaticFile(context);
                    }
                }
            }
            catch (Exception)
            {
                // Only a fixed message is logged here; the exception itself is not passed to the
                // log.
                SysLog.Debug("响应客户端异常...");
                try
                {
                    if (!IsResponsed)
                    {
                        //缺陷: 此时非常有可能还调用了 buffer写数据, 这样context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;就会引发出错: 响应流 写操作后 体状态不能再 设置.
                        context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;

                        var buffer = Encoding.UTF8.GetBytes("InternalServerError\r\n" + Environment.NewLine);
                        context.Response.ContentLength64 = buffer.Length;
                        context.Response.ContentEncoding = Encoding.UTF8;
                        var output = context.Response.OutputStream;
                        output.Write(buffer, 0, buffer.Length);
                    }
                }
                catch (Exception ex)
                {
                    SysLog.Error("响应客户端失败...", ex);
                    //Ignore.
                }
            }
            finally
            {
                try
                {
                    // Runs on every path, including a 404 that set no body, so the client always
                    // gets a completed response.
                    context.Response.Close();
                }
                catch (Exception ex)
                {
                    SysLog.Error("响应客户端失败...", ex);
                    //Ignore.
                }
            }
        }
        /// <summary>
        /// Writes the given status code and UTF-8 text followed by a newline; by default it sends
        /// 500 with the busy message. It does not close the response.
        /// </summary>
        private static void BreakLongTimeRequest(HttpListenerContext context, string statusText = "服务器繁忙，请稍后再试", HttpStatusCode statusCode = HttpStatusCode.InternalServerError)
        {
            context.Response.StatusCode = (int)statusCode;

            var buffer = Encoding.UTF8.GetBytes(statusText + Environment.NewLine);
            context.Response.ContentLength64 = buffer.Length;
            context.Response.ContentEncoding = Encoding.UTF8;
            var output = context.Response.OutputStream;
            output.Write(buffer, 0, buffer.Length);
        }


        //如果是文件夹则返回首页，否则读取并返回文件内容
        private async Task HandleStaticFile(HttpListenerContext context)
        {
            // Trailing separators are trimmed so that the containment check below can add exactly
            // one separator after the root.
            var root = Path.GetFullPath(string.IsNullOrEmpty(this.WebRoot) ? "." : this.WebRoot)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The URL path loses its leading and trailing slashes, takes the platform separator,
            // and GetFullPath resolves any ".." segments before the check below.
            var path = Path.GetFullPath(Path.Combine(root, context.Request.Url.LocalPath.Trim('/').Replace('/', Path.DirectorySeparatorChar)));
            // Example: with a root of C:\app\wwwroot, the path /../secret.txt resolves to
            // C:\app\secret.txt, which is outside the root and gets 404; the added separator also
            // stops C:\app\wwwroot2 from passing as inside the root.
            if (!string.Equals(path, root, StringComparison.OrdinalIgnoreCase)
                && !path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            // A directory, including the root itself for "/", is served through its index.html.
            if (Directory.Exists(path))
            {
                path = Path.Combine(path, "index.html");
            }
            if (!File.Exists(path))
            {
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                return;
            }
            using (var file = File.OpenRead(path))
            {
                //这里可以读取文件头信息, 设置context->Response.ContentType
                var extension = Path.GetExtension(path);
                var mimeType = GetMimeType(extension);
                context.Response.ContentType = mimeType;
                //抑制浏览器缓存
                context.Response.Headers.Set("Access-Control-Allow-Origin", "*");//设置允许跨域的网站
                context.Response.Headers.Set("Access-Control-Allow-Methods", "POST, PUT, DELETE, GET, OPTIONS");//设置支持的HTTP方法
                // These headers tell clients not to cache served files.
                context.Response.Headers.Set("Cache-Control", "no-cache, no-store, must-revalidate");

                //这里可以读取文件内容, 并发送回客户端
                await file.CopyToAsync(context.Response.OutputStream);
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive, so ".PNG" and unknown extensions both fall back
        /// to text/plain.
        /// </summary>
        public static string GetMimeType(string FileExtension)
        {
            switch (FileExtension)
            {
                case ".ico":
                    return "image/x-icon";
                case ".bmp":
                    return "image/bmp";
                case ".gif":
                    return "image/gif";
                case ".jpeg":
                    return "image/jpeg";
                case ".jpg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".tif":
                    return "image/tiff";
                case ".tiff":
                    return "image/tiff";
                case ".css":
                    return "text/css";
                case ".html":
                    return "text/html";
                case ".htm":
                    return "text/html";
                case ".js":
                    return "application/x-javascript";
                case ".htc":
                    return "text/x-component";
                case ".bmml":
                    return "text/x-bmml";
                case ".rtx":
                    return "text/vnd.rn-realtext";
                case ".doc":
                    return "application/msword";
                case ".docx":
                    return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
                case ".xls":
                    return "application/vnd.ms-excel";
                case ".pdf":
                    return "application/pdf";
                case ".ppt":
                    return "application/vnd.ms-powerpoint";
                case ".rtf":
                    return "application/msword";
                case ".tar":
                    return "application/x-tar";
                case ".swf":
                    return "application/x-shockwave-flash";
                case ".mp3":
                    return "audio/mpeg";
                case ".wav":
                    return "audio/wav";
                case ".wma":
                    return "audio/x-ms-wma";

                default:
                    return "text/plain";
            }
        }


        /// <summary>
        /// Does nothing unless the listener is listening; the worker loops stay waiting on the
        /// semaphore afterward.
        /// </summary>
        public void Stop()
        {
            if (Listener.IsListening)
            {
                Listener.Stop();
                Listener.Close();
                IsRunning = false;
                Console.WriteLine($"WebApi server stop on {port} ...");
            }
        }

        /// <summary>
        /// Static, so every WebApiSer instance in the process shares the same routes.
        /// </summary>
        public static class RouteTable
        {
            private static readonly Dictionary<string, ApiHandlerDelegate> HandlerDictionary;

            public static bool TryGetHandler(string path, out ApiHandlerDelegate handler)
            {
                // Keys are lowercased and compared with OrdinalIgnoreCase, so "/Api/Test" and
                // "/api/test" find the same handler.
                return HandlerDictionary.TryGetValue(path.ToLower(), out handler);
            }

            public static void Register(string path, ApiHandlerDelegate handler)
            {
                // Dictionary.Add throws ArgumentException for a path already registered, and paths
                // that differ only in case count as the same path.
                HandlerDictionary.Add(path.ToLower(), handler);
            }

            static RouteTable()
            {
                HandlerDictionary = new Dictionary<string, ApiHandlerDelegate>(StringComparer.OrdinalIgnoreCase);
            }
        }

        public class ApiResponse
        {
            public int StatusCode { get; set; }
            public string ContentType { get; set; }
            public string Content { get; set; }

            /// <summary>
            /// The two-argument form always sends status 200.
            /// </summary>
            public ApiResponse(string contentType, string content) : this((int)HttpStatusCode.OK, contentType, content)
            {
            }
            public ApiResponse(int statusCode, string contentType, string content)
            {
                StatusCode = statusCode;
                ContentType = contentType;
                Content = content;
            }
        }
    }
}
