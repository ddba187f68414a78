// Shared by the stand-in servers in stubs/ (LotteryApi, BackOffice): a small HTTP/1.1 server on
// 127.0.0.1 that hands each request to a handler and writes its answer as JSON or text, one
// request per connection. (Mono's HttpListener refuses a POST without a body, which the plug-in sends.)
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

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

    public class StubRequest
    {
        public string Path { get; set; }
        public NameValueCollection Query { get; set; }
        public Dictionary<string, string> Cookies { get; set; }
    }

    public abstract class JsonHttpServer : IDisposable
    {
        private TcpListener _listener;
        private readonly object _sync = new object();

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Answers one request: a string is sent as text, anything else as JSON.</summary>
        protected abstract object Handle(StubRequest request, JToken body);

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                using (var stream = client.GetStream())
                {
                    try
                    {
                        Answer(stream);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        private void Answer(Stream stream)
        {
            var head = ReadLine(stream).Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
            headers.TryGetValue("Content-Length", out string length);
            // The body length comes only from Content-Length. A chunked body, which a real HTTP
            // server decodes, is read here as empty, and its bytes are left unread on the stream.
            var bytes = new byte[int.Parse(length ?? "0")];
            for (int read = 0; read < bytes.Length;)
                read += stream.Read(bytes, read, bytes.Length - read);
            var url = new Uri("http://127.0.0.1" + head[1]);
            headers.TryGetValue("Cookie", out string cookies);
            var request = new StubRequest
            {
                Path = url.AbsolutePath,
                Query = HttpUtility.ParseQueryString(url.Query),
                Cookies = (cookies ?? "").Split(';').Where(x => x.Contains('=')).ToDictionary(x => x.Split('=')[0].Trim(), x => x.Substring(x.IndexOf('=') + 1).Trim())
            };
            int status = 200;
            string text;
            try
            {
                string json = Encoding.UTF8.GetString(bytes);
                lock (_sync)
                {
                    var answer = Handle(request, string.IsNullOrWhiteSpace(json) ? new JObject() : JToken.Parse(json));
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
            Console.WriteLine($"{head[0]} {head[1]} -> {status}");
            var body = Encoding.UTF8.GetBytes(text);
            // Every answer closes the connection, and any status other than 200 gets the reason
            // phrase "Error". An HTTP/1.1 server normally keeps the connection open and sends each
            // status's own phrase.
            var header = Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            stream.Write(header, 0, header.Length);
            stream.Write(body, 0, body.Length);
        }

        private static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    throw new IOException("Connection closed");
                line.Add((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private static string ErrorBody(int status, string code, string message)
        {
            return JsonConvert.SerializeObject(new { timestamp = DateTime.UtcNow.ToString("o"), code, status, message });
        }

        /// <summary>Runs a stand-in from the command line: port, then an optional seed file.</summary>
        public static void RunMain(string[] args, Func<string, JsonHttpServer> create, string defaultSeed)
        {
            var seed = args.Length > 1 ? args[1] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, defaultSeed);
            var server = create(seed);
            server.Start(int.Parse(args[0]));
            Console.WriteLine($"Listening on http://127.0.0.1:{args[0]}/ (seed {seed})");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
