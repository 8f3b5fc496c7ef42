/*
 * Starts a small HTTP server for trying the library. It registers one JSON route that turns the n
 * query value into Chinese currency text, serves static files from wwwroot, and runs until Enter
 * is pressed.
 */
using System;
using System.Threading.Tasks;
using UtilTools;

namespace UtilTools.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // The first argument picks the port; a missing or non-numeric argument falls back to
            // 8080.
            int port = args.Length > 0 ? args[0].ObjToInt32(8080) : 8080;

            // /api/chinese?n=1005.5 → {"Number": 1005.5, "Chinese": "壹仟零伍元伍角"}
            WebApiSer.RouteTable.Register("/api/chinese", context =>
            {
                decimal n = context.Request.QueryString["n"].ObjToDecimal(0m);
                var body = new { Number = n, Chinese = n.ToChinese() }.ToJson();
                return Task.FromResult(new WebApiSer.ApiResponse("application/json", body));
            });

            var server = new WebApiSer("localhost", port, "wwwroot");
            server.Start();
            SysLog.Info($"example started on port {port}");

            Console.WriteLine($"http://localhost:{port}/ , press Enter to stop");
            Console.ReadLine();
            server.Stop();
        }
    }
}
