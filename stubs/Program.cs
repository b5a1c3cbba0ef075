/*
 * Stand-in for the MiveLor_Restoran POS app, an outside program that is not part of this project.
 * It only serves what the closer and the installer call: an HTTP server on 127.0.0.1, port 3000 or
 * "--port N", that answers POST /api/shutdown with 200 and then exits. "--background" (the
 * autostart argument) is accepted and changes nothing.
 */
using System;
using System.Net;

namespace MiveLorStub
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            int port = 3000;
            for (int i = 0; i < args.Length; i++) {
                int p;
                if (args[i] == "--port" && (i + 1) < args.Length && int.TryParse(args[i + 1], out p) && p > 0) port = p;
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("MiveLor_Restoran (stand-in) listening on 127.0.0.1:" + port);
            while (true) {
                HttpListenerContext ctx = listener.GetContext();
                bool shutdown = ctx.Request.HttpMethod == "POST" && ctx.Request.Url.AbsolutePath == "/api/shutdown";
                // A request that the listener has already refused itself (such as a POST with no
                // Content-Length, answered 411) arrives with its response closed.
                try {
                    ctx.Response.StatusCode = shutdown ? 200 : 404;
                    ctx.Response.Close();
                } catch (ObjectDisposedException) { continue; }
                if (shutdown) {
                    Console.WriteLine("shutdown requested");
                    listener.Stop();
                    return 0;
                }
            }
        }
    }
}
