// Stand-in for Crestron's SIMPL# SDK (Crestron.SimplSharp.CrestronWebSocketClient): a blocking WebSocket
// client on System.Net.WebSockets.ClientWebSocket, only the members CynapBase calls. Not Crestron's code.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;

namespace Crestron.SimplSharp.CrestronWebSocketClient
{
    public class WebSocketClient : IDisposable
    {
        public enum WEBSOCKET_RESULT_CODES
        {
            WEBSOCKET_CLIENT_SUCCESS = 0,
            WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED = 3,
        }

        public enum WEBSOCKET_PACKET_TYPES
        {
            LWS_WS_OPCODE_07__BINARY_FRAME = 2,
        }

        private ClientWebSocket gwSocket;
        private readonly object gnSendLock = new object();
        private readonly object gnReceiveLock = new object();

        public string Host { get; set; }
        public string URL { get; set; }
        public int Port { get; set; }
        public bool SSL { get; set; }
        public string Origin { get; set; }
        public bool VerifyServerCertificate { get; set; }

        public bool Connected
        {
            get { return gwSocket != null && gwSocket.State == WebSocketState.Open; }
        }

        public WEBSOCKET_RESULT_CODES ConnectEx()
        {
            try
            {
                gwSocket = new ClientWebSocket();
                if (!VerifyServerCertificate)
                {
                    gwSocket.Options.RemoteCertificateValidationCallback = delegate { return true; };
                }
                UriBuilder uri = new UriBuilder(URL) { Port = Port };
                gwSocket.ConnectAsync(uri.Uri, new CancellationTokenSource(10000).Token).GetAwaiter().GetResult();
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
            }
            catch (Exception)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED;
            }
        }

        public WEBSOCKET_RESULT_CODES Send(byte[] data, uint length, WEBSOCKET_PACKET_TYPES packetType)
        {
            try
            {
                lock (gnSendLock)
                {
                    gwSocket.SendAsync(new ArraySegment<byte>(data, 0, (int)length), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
                }
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
            }
            catch (Exception)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED;
            }
        }

        /// <summary>
        /// Waits for one whole message
        /// </summary>
        public WEBSOCKET_RESULT_CODES Receive(ref byte[] data, ref WEBSOCKET_PACKET_TYPES packetType)
        {
            try
            {
                lock (gnReceiveLock)
                {
                    MemoryStream message = new MemoryStream();
                    byte[] buffer = new byte[8192];
                    WebSocketReceiveResult result;
                    do
                    {
                        result = gwSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).GetAwaiter().GetResult();
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED;
                        }
                        message.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    data = message.ToArray();
                    packetType = WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME;
                }
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
            }
            catch (Exception)
            {
                return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SOCKET_CONNECTION_FAILED;
            }
        }

        public WEBSOCKET_RESULT_CODES Disconnect()
        {
            if (gwSocket != null) gwSocket.Abort();
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
        }

        public void Dispose()
        {
            if (gwSocket != null) gwSocket.Dispose();
        }
    }
}
