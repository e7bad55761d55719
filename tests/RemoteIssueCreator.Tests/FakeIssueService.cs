using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace RemoteIssueCreator.Tests
{
    /// <summary>
    /// A listener on 127.0.0.1 at a free port that records each multipart POST (its path and parts) and
    /// answers with what Answer gives for the path, as the issue service's contract says.
    /// </summary>
    public sealed class FakeIssueService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Uri { get; }

        public List<(string Path, Dictionary<string, Part> Parts)> Requests { get; } = new List<(string, Dictionary<string, Part>)>();

        public Func<string, (int Status, string Body)> Answer { get; set; } = path => (200, "\"Authentication successful\"");

        public FakeIssueService()
        {
            Uri = $"http://127.0.0.1:{FreePort()}";
            _listener.Prefixes.Add(Uri + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }

                var path = context.Request.Url.AbsolutePath;
                lock (Requests)
                    Requests.Add((path, ReadParts(context.Request)));
                var (status, body) = Answer(path);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public class Part
        {
            public string FileName;
            public string Content;
        }

        private static Dictionary<string, Part> ReadParts(HttpListenerRequest request)
        {
            var boundary = "--" + Regex.Match(request.ContentType, "boundary=\"?([^\";]+)").Groups[1].Value;
            string body;
            using (var reader = new System.IO.StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var parts = new Dictionary<string, Part>();
            foreach (var section in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                var header_end = section.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (header_end < 0)
                    continue;
                var headers = section.Substring(0, header_end);
                var name = Regex.Match(headers, "\\bname=\"?([^\";\r]+)").Groups[1].Value;
                var file_name = Regex.Match(headers, "\\bfilename=\"?([^\";\r]+)");
                parts[name] = new Part
                {
                    FileName = file_name.Success ? file_name.Groups[1].Value : null,
                    Content = section.Substring(header_end + 4, section.Length - header_end - 6)
                };
            }
            return parts;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
