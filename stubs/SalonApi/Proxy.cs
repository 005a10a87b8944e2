// Stand-in for the salon's web service, Instagram's feed, the salon site's portfolio folder and
// Sentry's ingest, which the app reaches at fixed https hosts. It runs in process on 127.0.0.1 as
// the HTTP proxy of the process: on CONNECT it answers TLS with a certificate for the asked host,
// signed by its own CA (trusted once in the CurrentUser Root store), and serves the requests inside.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Authentication;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace SalonApi
{
    public static partial class Server
    {
        /// <summary>
        /// Start reuses a CA from the user's My store, or creates one, then calls Load. It listens
        /// on a loopback port and points HttpClient.DefaultProxy at it. Each connection is served
        /// on its own task, either as one plain proxied request or, after CONNECT, as TLS with a
        /// per-host certificate cached in Certificates, carrying any number of requests. Each
        /// request goes to Answer with its method, absolute URI, Authorization header and body. The
        /// result is written back with its status, Content-Length, and a content type of text/html
        /// when the content starts with '&lt;', otherwise application/json.
        /// </summary>
        const string CaName = "CN=SalonApi stand-in CA";
        static TcpListener _listener;
        static X509Certificate2 _ca;
        static readonly ConcurrentDictionary<string, X509Certificate2> Certificates = new ConcurrentDictionary<string, X509Certificate2>();

        /// <summary>Starts once per process and makes every HttpClient of the process use it as its proxy.</summary>
        public static void Start()
        {
            lock (Certificates)
            {
                if (_listener != null) return;
                _ca = TrustedCa();
                Load();
                _listener = new TcpListener(IPAddress.Loopback, 0);
                _listener.Start();
                HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}");
                Task.Run(Accept);
            }
        }

        static X509Certificate2 TrustedCa()
        {
            using (var my = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                my.Open(OpenFlags.ReadWrite);
                foreach (var found in my.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, CaName, false))
                    if (found.HasPrivateKey && found.NotAfter > DateTime.Now.AddDays(1)) return found;

                var request = new CertificateRequest(CaName, ECDsa.Create(ECCurve.NamedCurves.nistP256), HashAlgorithmName.SHA256);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                var ca = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
                my.Add(ca);
                using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    root.Open(OpenFlags.ReadWrite);
                    root.Add(new X509Certificate2(ca.Export(X509ContentType.Cert)));
                }
                return ca;
            }
        }

        static X509Certificate2 CertificateFor(string host) => Certificates.GetOrAdd(host, _ =>
        {
            var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(host);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var serial = new byte[8];
            RandomNumberGenerator.Fill(serial);
            using (var certificate = request.Create(_ca, DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(30), serial))
                return certificate.CopyWithPrivateKey(key);
        });

        static async Task Accept()
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var head = await ReadHead(stream);
                    if (head == null) return;
                    var requestLine = head.Split("\r\n")[0].Split(' ');
                    if (requestLine[0] != "CONNECT")
                    {
                        await Respond(stream, head, await ReadBody(stream, head));
                        return;
                    }
                    var host = requestLine[1].Split(':')[0];
                    await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                    var tls = new SslStream(stream);
                    await tls.AuthenticateAsServerAsync(CertificateFor(host));
                    while ((head = await ReadHead(tls)) != null)
                        await Respond(tls, head, await ReadBody(tls, head), host);
                }
                catch (IOException) { }
                catch (AuthenticationException) { }
            }
        }

        static async Task<string> ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            var one = new byte[1];
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one, 0, 1) == 0) return null;
                head.Append((char)one[0]);
            }
            return head.ToString();
        }

        static string Header(string head, string name)
        {
            foreach (var line in head.Split("\r\n"))
                if (line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase)) return line.Substring(name.Length + 1).Trim();
            return null;
        }

        static async Task<byte[]> ReadBody(Stream stream, string head)
        {
            var body = new byte[int.Parse(Header(head, "Content-Length") ?? "0")];
            for (int read = 0; read < body.Length;)
                read += await stream.ReadAsync(body, read, body.Length - read);
            if (Header(head, "Content-Encoding") != "gzip") return body;
            using (var unzipped = new MemoryStream())
            {
                using (var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress)) gzip.CopyTo(unzipped);
                return unzipped.ToArray();
            }
        }

        static async Task Respond(Stream stream, string head, byte[] body, string host = null)
        {
            var requestLine = head.Split("\r\n")[0].Split(' ');
            var target = requestLine[1];
            var uri = target.StartsWith("http") ? new Uri(target) : new Uri($"https://{host}{target}");
            var (status, content) = Answer(requestLine[0], uri, Header(head, "Authorization"), Encoding.UTF8.GetString(body));
            var bytes = Encoding.UTF8.GetBytes(content ?? "");
            var reason = ((HttpStatusCode)status).ToString();
            var type = content != null && content.StartsWith("<") ? "text/html" : "application/json";
            await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {reason}\r\nContent-Type: {type}; charset=utf-8\r\nContent-Length: {bytes.Length}\r\n\r\n"));
            await stream.WriteAsync(bytes);
            await stream.FlushAsync();
        }
    }
}
