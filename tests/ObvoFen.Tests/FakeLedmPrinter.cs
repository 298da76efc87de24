/*
 * Serves fixed XML replies to HTTP requests on the loopback address, one request per connection,
 * so tests can talk to it as to a printer. Each listener accepts connections in a background loop
 * and hands each one to Serve. Serve wraps the stream in TLS when needed, using one self-signed
 * certificate per process, then reads the request line, headers and body and asks Answer for a
 * status and a document. Answer picks the reply by method and path, reading FirmwareState and
 * AutomaticUpdate, which tests set. A PUT to the config path counts itself and may change
 * AutomaticUpdate. Dispose stops the listeners.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace ObvoFen.Tests
{
    /// <summary>
    /// A printer's LEDM web service on 127.0.0.1, over http (port 80) and, when asked, https (port 443), as
    /// a printer serves it: product data, firmware update state, and the automatic firmware update setting,
    /// which a PUT changes.
    /// </summary>
    internal sealed class FakeLedmPrinter : IDisposable
    {
        internal const string Location = "127.0.0.1";
        internal const string Model = "HP OfficeJet Pro 9010 series";
        internal const string SerialNumber = "TH12AB34CD5678";
        internal const string ProductNumber = "3UK83B";
        internal const string Uuid = "1c852a4d-b800-1f08-abcd-0123456789ab";

        /// <summary>
        /// Static, so it is created once per process and shared by every instance, and the static
        /// constructor's callback can compare against its thumbprint.
        /// </summary>
        private static readonly X509Certificate2 certificate = CreateCertificate();
        private readonly TcpListener[] listeners;

        /// <summary>
        /// The callback is process-wide and is set once, before any instance exists.
        /// </summary>
        static FakeLedmPrinter()
        {
            // The printer's certificate is self-signed: accept it, and only it.
            ServicePointManager.ServerCertificateValidationCallback = (sender, presented, chain, errors) =>
                presented != null && presented.GetCertHashString() == certificate.Thumbprint;
        }

        internal FakeLedmPrinter(bool http = true, bool https = false)
        {
            // A protocol that was not asked for leaves null in the array, and Dispose skips it.
            listeners = new[] { http ? Listen(80, false) : null, https ? Listen(443, true) : null };
        }

        internal string FirmwareState { get; set; } = "idle";

        internal string AutomaticUpdate { get; set; } = "disabled";

        internal HttpStatusCode ConfigPutStatus { get; set; } = HttpStatusCode.OK;

        internal TimeSpan ConfigPutDelay { get; set; }

        /// <summary>
        /// A field rather than a property, so Interlocked.Increment can take it by ref, because
        /// requests are served on separate tasks.
        /// </summary>
        internal int ConfigPutCount;

        public void Dispose()
        {
            foreach (TcpListener listener in listeners)
            {
                listener?.Stop();
            }
        }

        private TcpListener Listen(int port, bool tls)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    // Each client gets its own task, so a PUT held back by ConfigPutDelay does not
                    // stop further connections from being accepted.
                    _ = Task.Run(() => Serve(client, tls));
                }
            });
            return listener;
        }

        private void Serve(TcpClient client, bool tls)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    if (tls)
                    {
                        var sslStream = new SslStream(stream);
                        // CreateSelfSigned returns the certificate with its private key, which the
                        // server side of the handshake needs.
                        sslStream.AuthenticateAsServer(certificate);
                        stream = sslStream;
                    }

                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // For example, "PUT /FirmwareUpdate/WebFWUpdate/Config HTTP/1.1" splits into
                    // the method, the path and the version.
                    string[] requestLine = reader.ReadLine().Split(' ');
                    int contentLength = 0;
                    // The headers end at the empty line, or at null if the stream ends first.
                    for (string header = reader.ReadLine(); !string.IsNullOrEmpty(header); header = reader.ReadLine())
                    {
                        if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            // int.Parse allows surrounding whitespace, so "Content-Length: 42"
                            // gives 42.
                            contentLength = int.Parse(header.Substring("Content-Length:".Length));
                        }
                    }
                    var body = new char[contentLength];
                    // Read may return fewer characters than asked for, so it loops until the whole
                    // body is in. With ASCII decoding, one byte is one character, so the byte
                    // count in the header matches.
                    for (int read = 0; read < contentLength;)
                    {
                        read += reader.Read(body, read, contentLength - read);
                    }

                    (HttpStatusCode status, string content) = Answer(requestLine[0], requestLine[1], new string(body));
                    byte[] bytes = Encoding.UTF8.GetBytes(content);
                    // The reason phrase is the enum name, so a 404 is sent as "404 NotFound".
                    // Content-Length is the UTF-8 byte count of the body.
                    byte[] head = Encoding.ASCII.GetBytes($"HTTP/1.1 {(int)status} {status}\r\nContent-Type: text/xml\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception)
            {
                // The client went away, e.g. after its own timeout.
            }
        }

        private (HttpStatusCode, string) Answer(string method, string path, string body)
        {
            // The key is the method and the path joined by a space, so a path with a query string
            // matches no case and gets 404.
            switch (method + " " + path)
            {
                case "GET /DevMgmt/ProductConfigDyn.xml":
                    return (HttpStatusCode.OK,
                        "<prdcfgdyn:ProductConfigDyn xmlns:prdcfgdyn=\"http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05\" xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\">" +
                        $"<prdcfgdyn:ProductInformation><dd:MakeAndModel>{Model}</dd:MakeAndModel><dd:SerialNumber>{SerialNumber}</dd:SerialNumber>" +
                        $"<dd:ProductNumber>{ProductNumber}</dd:ProductNumber><dd:UUID>{Uuid}</dd:UUID></prdcfgdyn:ProductInformation></prdcfgdyn:ProductConfigDyn>");
                case "GET /FirmwareUpdate/WebFWUpdate/State":
                    return (HttpStatusCode.OK, $"<fwudyn:FirmwareUpdateState xmlns:fwudyn=\"{FirmwareNamespace}\"><fwudyn:Status>{FirmwareState}</fwudyn:Status></fwudyn:FirmwareUpdateState>");
                case "GET /FirmwareUpdate/WebFWUpdate/Config":
                    return (HttpStatusCode.OK, ConfigDocument());
                case "PUT /FirmwareUpdate/WebFWUpdate/Config":
                    Interlocked.Increment(ref ConfigPutCount);
                    // The count goes up before the delay, so a test can see that the request
                    // arrived while its reply is still held back.
                    Thread.Sleep(ConfigPutDelay);
                    if (ConfigPutStatus == HttpStatusCode.OK)
                    {
                        // If the body has no such element, Groups[1].Value is empty and
                        // AutomaticUpdate becomes empty. With any status other than OK, the
                        // setting stays as it was, but the current document is still returned.
                        AutomaticUpdate = Regex.Match(body, "<fwudyn:AutomaticUpdate>(\\w+)</").Groups[1].Value;
                    }
                    return (ConfigPutStatus, ConfigDocument());
                default:
                    return (HttpStatusCode.NotFound, string.Empty);
            }
        }

        private const string FirmwareNamespace = "http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12";

        /// <summary>
        /// Both AutomaticCheck and AutomaticUpdate carry the value of AutomaticUpdate.
        /// </summary>
        private string ConfigDocument() =>
            $"<fwudyn:FirmwareUpdateConfig xmlns:fwudyn=\"{FirmwareNamespace}\"><fwudyn:AutomaticCheck>{AutomaticUpdate}</fwudyn:AutomaticCheck><fwudyn:AutomaticUpdate>{AutomaticUpdate}</fwudyn:AutomaticUpdate></fwudyn:FirmwareUpdateConfig>";

        private static X509Certificate2 CreateCertificate()
        {
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + Location, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The certificate is valid from a day before creation to a day after, so it is
                // already valid when it is made and stays valid through a test run.
                return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            }
        }
    }
}
