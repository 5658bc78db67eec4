// Stands in for the course portal's web servers: a loopback HTTP proxy (plain requests in absolute
// form, https through CONNECT + TLS with a local certificate) that answers every request itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Portal
{
    public sealed class Request
    {
        public string Method, Host, Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Q(string key) => Query.TryGetValue(key, out var v) ? v : "";
    }

    public sealed class Response
    {
        public int Status = 200;
        public string ContentType = "application/octet-stream";
        public byte[] Body = new byte[0];

        public static Response Text(string text, string type) =>
            new Response { ContentType = type, Body = new UTF8Encoding(false).GetBytes(text) };
        public static Response NotFound(string what) =>
            new Response { Status = 404, ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes("not found: " + what) };
    }

    /// <summary>The proxy server. Every connection carries one request and is answered with Connection: close.</summary>
    public sealed class PortalServer : IDisposable
    {
        readonly TcpListener listener;
        readonly X509Certificate2 cert;
        readonly Routes routes;
        volatile bool stopped;

        public int Port { get; }
        public string DataDir { get; }
        /// <summary>Called with one line per answered request (null: quiet).</summary>
        public Action<string> Log { get; set; }

        PortalServer(int port, string dataDir, string pfxPath)
        {
            DataDir = Path.GetFullPath(dataDir);
            SampleMedia.Ensure(DataDir);
            routes = new Routes(DataDir);
            if (pfxPath != null) cert = new X509Certificate2(pfxPath, "");
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "portal-accept" }.Start();
        }

        /// <summary>Starts listening on 127.0.0.1:port (0 = any free port); pfxPath null = no https.</summary>
        public static PortalServer Start(int port, string dataDir, string pfxPath) => new PortalServer(port, dataDir, pfxPath);

        public void Stop()
        {
            stopped = true;
            try { listener.Stop(); } catch (Exception) { }
        }

        public void Dispose() => Stop();

        void AcceptLoop()
        {
            while (!stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { if (stopped) return; continue; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = client.SendTimeout = 30000;
                    NetworkStream net = client.GetStream();
                    string[] head = ReadHead(net);
                    if (head == null) return;
                    string[] line = head[0].Split(' ');
                    if (line.Length < 3) return;
                    if (line[0].Equals("CONNECT", StringComparison.OrdinalIgnoreCase))
                    {
                        if (cert == null) { Send(net, "CONNECT", Response.NotFound("no TLS configured"), client); return; }
                        // A standard CONNECT proxy relays the encrypted bytes to the named host;
                        // here TLS ends in this process with the local certificate, so the client
                        // must accept that certificate, and it gets one answer for the host named
                        // on the CONNECT line.
                        byte[] ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
                        net.Write(ok, 0, ok.Length);
                        using (var ssl = new SslStream(net, true))
                        {
                            ssl.AuthenticateAsServer(cert, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                            string[] inner = ReadHead(ssl);
                            if (inner == null) return;
                            string host = line[1].Split(':')[0];
                            Answer(ssl, Parse(inner, host), client);
                        }
                    }
                    else Answer(net, Parse(head, null), client);
                }
                catch (Exception e)
                {
                    Log?.Invoke("connection error: " + e.Message);
                }
            }
        }

        void Answer(Stream s, Request req, TcpClient client)
        {
            Response resp;
            try { resp = routes.Handle(req); }
            catch (Exception e) { resp = new Response { Status = 500, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes(e.ToString()) }; }
            Log?.Invoke($"{req.Method} {req.Host}{req.Path} {string.Join("&", req.Query.Keys)} -> {resp.Status} ({resp.Body.Length} bytes)");
            Send(s, req.Method, resp, client);
        }

        static void Send(Stream s, string method, Response r, TcpClient client)
        {
            string reason = r.Status == 200 ? "OK" : r.Status == 404 ? "Not Found" : "Error";
            string head = $"HTTP/1.1 {r.Status} {reason}\r\nContent-Type: {r.ContentType}\r\nContent-Length: {r.Body.Length}\r\n" +
                          "Cache-Control: no-cache\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n";
            byte[] h = Encoding.ASCII.GetBytes(head);
            s.Write(h, 0, h.Length);
            if (!method.Equals("HEAD", StringComparison.OrdinalIgnoreCase))
                for (int off = 0; off < r.Body.Length; off += 65536)
                    s.Write(r.Body, off, Math.Min(65536, r.Body.Length - off));
            s.Flush();
            // Close gracefully: stop sending, then wait (briefly) for the client to close its side.
            try
            {
                client.Client.Shutdown(SocketShutdown.Send);
                client.Client.ReceiveTimeout = 2000;
                var buf = new byte[4096];
                while (client.Client.Receive(buf) > 0) { }
            }
            catch (Exception) { }
        }

        /// <summary>Reads the request line and headers (up to the empty line); null at end of stream.</summary>
        static string[] ReadHead(Stream s)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 65536)
            {
                int b = s.ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == 13 && bytes[n - 3] == 10 && bytes[n - 2] == 13 && bytes[n - 1] == 10)
                    return Encoding.UTF8.GetString(bytes.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
            return null;
        }

        /// <summary>Splits "GET http://host/path?query" or "GET /path?query" (+ Host header) into a Request.</summary>
        static Request Parse(string[] head, string tunnelHost)
        {
            string[] line = head[0].Split(' ');
            var req = new Request { Method = line[0].ToUpperInvariant(), Host = tunnelHost ?? "" };
            string target = line[1];
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme > 0)
            {
                string rest = target.Substring(scheme + 3);
                int slash = rest.IndexOf('/');
                req.Host = slash < 0 ? rest : rest.Substring(0, slash);
                target = slash < 0 ? "/" : rest.Substring(slash);
            }
            else
                foreach (string h in head)
                    if (h.StartsWith("Host:", StringComparison.OrdinalIgnoreCase)) req.Host = h.Substring(5).Trim();
            req.Host = req.Host.Split(':')[0].ToLowerInvariant();
            int hash = target.IndexOf('#');
            if (hash >= 0) target = target.Substring(0, hash);
            int q = target.IndexOf('?');
            string path = q < 0 ? target : target.Substring(0, q);
            req.Path = Regex.Replace(Uri.UnescapeDataString(path), "/{2,}", "/");
            if (q >= 0)
                foreach (string pair in target.Substring(q + 1).Split('&', '?'))
                {
                    if (pair.Length == 0) continue;
                    int eq = pair.IndexOf('=');
                    string k = eq < 0 ? pair : pair.Substring(0, eq), v = eq < 0 ? "" : pair.Substring(eq + 1);
                    req.Query[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
                }
            return req;
        }
    }
}
