// Stand-in for the WolfVision Cynap device (a device, not rebuilt): a WebSocket server on 127.0.0.1,
// ws on port 80 and wss on port 443 (self-signed certificate made at start), that answers each binary
// WolfProt message with exactly one reply: login, SET (remembered for its GET), 0D SET, and stored replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CynapDevice
{
    public class CynapDevice
    {
        private readonly string gsPassword;
        private readonly TextWriter gwLog;
        private readonly Dictionary<string, byte[]> gdReplies = new Dictionary<string, byte[]>();
        private readonly List<KeyValuePair<int, string>> glRequests = new List<KeyValuePair<int, string>>();
        private readonly Dictionary<TcpClient, int> glLinks = new Dictionary<TcpClient, int>();
        private X509Certificate2 gcCertificate;

        /// <summary>
        /// Number of links accepted so far; each link's requests carry its number
        /// </summary>
        public int Connections { get; private set; }

        /// <summary>
        /// While set, each new link is closed before the WebSocket handshake
        /// </summary>
        public bool Refusing { get; set; }

        public CynapDevice(string password, TextWriter log)
        {
            gsPassword = password;
            gwLog = log;
        }

        public void Start()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                gcCertificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            }
            Listen(80, false);
            Listen(443, true);
        }

        /// <summary>
        /// Stores a reply: "REQUEST-HEX-PREFIX REPLY-HEX [TEXT]", TEXT appended as Latin-1
        /// </summary>
        public void Seed(string line)
        {
            string[] parts = line.Trim('\r').Split(new[] { ' ' }, 3);
            List<byte> reply = new List<byte>(Convert.FromHexString(parts[1]));
            if (parts.Length > 2) reply.AddRange(Encoding.Latin1.GetBytes(parts[2]));
            lock (gdReplies)
            {
                gdReplies[parts[0].ToUpperInvariant()] = reply.ToArray();
            }
        }

        /// <summary>
        /// Requests (hex) received on the links numbered fromConnection and after
        /// </summary>
        public List<string> Requests(int fromConnection)
        {
            lock (glRequests)
            {
                return glRequests.FindAll(r => r.Key >= fromConnection).ConvertAll(r => r.Value);
            }
        }

        /// <summary>
        /// Drops the open links numbered fromConnection and after
        /// </summary>
        public void DropLinks(int fromConnection)
        {
            lock (glLinks)
            {
                foreach (KeyValuePair<TcpClient, int> link in glLinks)
                {
                    if (link.Value >= fromConnection) link.Key.Close();
                }
            }
        }

        private void Listen(int port, bool tls)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient link = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(link, tls));
                }
            });
        }

        private async Task Serve(TcpClient link, bool tls)
        {
            int number;
            lock (glLinks)
            {
                number = Connections++;
                glLinks.Add(link, number);
            }
            try
            {
                if (Refusing) return;
                Stream stream = link.GetStream();
                if (tls)
                {
                    SslStream ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(gcCertificate);
                    stream = ssl;
                }
                string handshake = "";
                while (!handshake.EndsWith("\r\n\r\n"))
                {
                    int c = stream.ReadByte();
                    if (c < 0) return;
                    handshake += (char)c;
                }
                string key = Regex.Match(handshake, @"Sec-WebSocket-Key:\s*(\S+)", RegexOptions.IgnoreCase).Groups[1].Value;
                string accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
                await stream.WriteAsync(response, 0, response.Length);
                WebSocket socket = WebSocket.CreateFromStream(stream, true, null, Timeout.InfiniteTimeSpan);
                bool loggedIn = false;
                byte[] buffer = new byte[65536];
                while (true)
                {
                    MemoryStream message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close) return;
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    byte[] request = message.ToArray();
                    lock (glRequests)
                    {
                        glRequests.Add(new KeyValuePair<int, string>(number, Convert.ToHexString(request)));
                    }
                    byte[] reply = Answer(request, ref loggedIn);
                    if (gwLog != null) gwLog.WriteLine("[{0}] {1} -> {2}", number, Convert.ToHexString(request), Convert.ToHexString(reply));
                    await socket.SendAsync(new ArraySegment<byte>(reply), WebSocketMessageType.Binary, true, CancellationToken.None);
                }
            }
            catch (Exception)
            {
                // the link was dropped
            }
            finally
            {
                lock (glLinks)
                {
                    glLinks.Remove(link);
                }
                link.Close();
            }
        }

        private byte[] Answer(byte[] request, ref bool loggedIn)
        {
            byte group = request.Length > 1 ? request[1] : (byte)0;
            byte index = request.Length > 2 ? request[2] : (byte)0;
            if (request.Length >= 6 && request[0] == 0x09 && group == 0xCB && index == 0x42)
            {
                loggedIn = Encoding.Latin1.GetString(request, 6, Math.Min(request[5], request.Length - 6)) == gsPassword;
                return new byte[] { (byte)(loggedIn ? 0x09 : 0x89), group, index, 0x00 };
            }
            if (!loggedIn)
            {
                return new byte[] { 0x89, group, index, 0x00 };
            }
            if (request.Length >= 4 && request[0] == 0x09)
            {
                byte[] stored = (byte[])request.Clone();
                stored[0] = 0x08;
                lock (gdReplies)
                {
                    gdReplies[Convert.ToHexString(new byte[] { 0x08, group, index, 0x00 })] = stored;
                }
                return new byte[] { 0x09, group, index, 0x00 };
            }
            if (request.Length > 0 && request[0] == 0x0D)
            {
                return new byte[] { 0x0D, group, index, 0x00, 0x00 };
            }
            string hex = Convert.ToHexString(request);
            string best = null;
            lock (gdReplies)
            {
                foreach (string key in gdReplies.Keys)
                {
                    if (hex.StartsWith(key, StringComparison.Ordinal) && (best == null || key.Length > best.Length)) best = key;
                }
                return best != null ? gdReplies[best] : new byte[] { 0x08, group, index, 0x01, 0x00 };
            }
        }
    }
}
