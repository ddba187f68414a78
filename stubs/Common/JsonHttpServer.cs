// Shared by the stand-in servers in stubs/ (LotteryApi, BackOffice): a small HTTP server on
// 127.0.0.1 that hands each request to a handler and writes its answer as JSON or text.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Stubs.Common
{
    /// <summary>An error answer: a non-2xx status with a JSON body.</summary>
    public class HttpError : Exception
    {
        public HttpError(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public int Status { get; }
        public string Code { get; }
    }

    public abstract class JsonHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _sync = new object();

        public void Start(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Answers one request: a string is sent as text, anything else as JSON.</summary>
        protected abstract object Handle(HttpListenerRequest request, JToken body);

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                string text;
                try
                {
                    string json = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    lock (_sync)
                    {
                        var answer = Handle(context.Request, string.IsNullOrWhiteSpace(json) ? new JObject() : JToken.Parse(json));
                        text = answer as string ?? JsonConvert.SerializeObject(answer);
                    }
                }
                catch (HttpError error)
                {
                    status = error.Status;
                    text = ErrorBody(error.Status, error.Code, error.Message);
                }
                catch (Exception ex)
                {
                    status = 400;
                    text = ErrorBody(400, "BAD_REQUEST", ex.Message);
                }
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.KeepAlive = false;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static string ErrorBody(int status, string code, string message)
        {
            return JsonConvert.SerializeObject(new { timestamp = DateTime.UtcNow.ToString("o"), code, status, message });
        }

        /// <summary>Runs a stand-in from the command line: port, then an optional seed file.</summary>
        public static void RunMain(string[] args, Func<string, JsonHttpServer> create, string defaultSeed)
        {
            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, defaultSeed);
            var server = create(seed);
            server.Start(int.Parse(args[0]));
            Console.WriteLine($"Listening on http://127.0.0.1:{args[0]}/ (seed {seed})");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
