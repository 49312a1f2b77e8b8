using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace renrovia.Tests
{
    // The HTTP server the tests point the settings at: 127.0.0.1 on a free port. It keeps each request's path
    // (with its query) and JSON body (null when the body is no JSON) and answers Reply's text with StatusCode.
    // Dispose stops it.
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly int Port = FreePort();
        public readonly List<Tuple<string, JObject>> Requests = new List<Tuple<string, JObject>>();
        public Func<string, JObject, string> Reply = (path, json) => null;
        public int StatusCode = 200;

        public LoopbackServer()
        {
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject json = null;
                try { json = JObject.Parse(body); } catch { }
                string path = ctx.Request.Url.PathAndQuery;
                lock (Requests) { Requests.Add(Tuple.Create(path, json)); }
                byte[] data = Encoding.UTF8.GetBytes(Reply(path, json) ?? "");
                ctx.Response.StatusCode = StatusCode;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.Close();
            }
        }

        // The body of the last request of this type.
        public JObject Sent(string type)
        {
            lock (Requests) { return Requests.FindLast(r => r.Item2 != null && (string)r.Item2["type"] == type).Item2; }
        }
    }
}
