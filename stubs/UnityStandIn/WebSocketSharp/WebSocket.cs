// Stand-in of websocket-sharp's client (WebSocketSharp) over .NET's ClientWebSocket: the served
// package (WebSocketSharp-netstandard) runs its ConnectAsync, SendAsync and CloseAsync through
// delegate BeginInvoke, which .NET does not support. As in the library, the events come on
// background threads; IsAlive reports an open connection (the library also pings). While a
// connection lives, the engine's frames keep to real time, as they do for a web request.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public static class Ext
    {
        public static bool IsNullOrEmpty(this string value) => value == null || value.Length == 0;
    }

    /// <summary>The TLS settings a wss:// connection uses.</summary>
    public class ClientSslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; }
        public RemoteCertificateValidationCallback ServerCertificateValidationCallback { get; set; }
    }

    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(bool binary, byte[] rawData)
        {
            IsBinary = binary;
            RawData = rawData;
        }

        public bool IsBinary { get; }
        public byte[] RawData { get; }
        public string Data => Encoding.UTF8.GetString(RawData);
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }
        public Exception Exception { get; }
    }

    public class CloseEventArgs : EventArgs
    {
        internal CloseEventArgs(ushort code, string reason, bool wasClean)
        {
            Code = code;
            Reason = reason;
            WasClean = wasClean;
        }

        public ushort Code { get; }
        public string Reason { get; }
        public bool WasClean { get; }
    }

    /// <summary>A client connection to a ws:// or wss:// URL.</summary>
    public class WebSocket
    {
        readonly Uri m_uri;
        readonly ClientWebSocket m_socket = new ClientWebSocket();
        readonly SemaphoreSlim m_sending = new SemaphoreSlim(1);
        Task m_connect = Task.CompletedTask;

        public WebSocket(string url)
        {
            m_uri = new Uri(url);
        }

        public ClientSslConfiguration SslConfiguration { get; } = new ClientSslConfiguration();

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;

        public bool IsAlive => m_socket.State == WebSocketState.Open;

        /// <summary>Connects in the background: OnOpen, then OnMessage for each message, and OnClose at the end.</summary>
        public void ConnectAsync()
        {
            UnityStandIn.Engine.BeginBackgroundWork();
            SocketsHttpHandler handler = new SocketsHttpHandler();
            handler.SslOptions.EnabledSslProtocols = SslConfiguration.EnabledSslProtocols;
            handler.SslOptions.RemoteCertificateValidationCallback = SslConfiguration.ServerCertificateValidationCallback;
            // As the web request stand-in, it reaches only the hosts WebTransport allows (this machine).
            m_connect = UnityEngine.Networking.WebTransport.HostAllowed(m_uri)
                ? m_socket.ConnectAsync(m_uri, new HttpMessageInvoker(handler), CancellationToken.None)
                : Task.FromException(new WebSocketException("Cannot connect to destination host (the stand-in reaches only 127.0.0.1)"));
            Task.Run(Run);
        }

        /// <summary>Connects and waits until the connection is open or has failed; the events come as with ConnectAsync.</summary>
        public void Connect()
        {
            ConnectAsync();
            ((IAsyncResult)m_connect).AsyncWaitHandle.WaitOne();
        }

        /// <summary>Sends a text message and waits until it is sent.</summary>
        public void Send(string data)
        {
            Send(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text).GetAwaiter().GetResult();
        }

        /// <summary>Sends a binary message in the background; completed gets whether it went out.</summary>
        public void SendAsync(byte[] data, Action<bool> completed)
        {
            Task.Run(async () =>
            {
                bool sent = await Send(data, WebSocketMessageType.Binary);
                completed?.Invoke(sent);
            });
        }

        /// <summary>Starts the closing handshake (once connected, when still connecting); OnClose follows when the server answers.</summary>
        public void CloseAsync()
        {
            Task.Run(async () =>
            {
                try
                {
                    await m_connect;
                    await m_socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                catch (Exception)
                {
                }
            });
        }

        async Task<bool> Send(byte[] data, WebSocketMessageType type)
        {
            await m_sending.WaitAsync();
            try
            {
                if (!IsAlive)
                {
                    OnError?.Invoke(this, new ErrorEventArgs("The current state of the connection is not Open.", null));
                    return false;
                }
                await m_socket.SendAsync(new ArraySegment<byte>(data), type, true, CancellationToken.None);
                return true;
            }
            catch (Exception e) when (e is WebSocketException || e is IOException || e is ObjectDisposedException)
            {
                OnError?.Invoke(this, new ErrorEventArgs("An error has occurred during a send.", e));
                return false;
            }
            finally
            {
                m_sending.Release();
            }
        }

        async Task Run()
        {
            try
            {
                await m_connect;
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ErrorEventArgs("An error has occurred during the connect.", e));
                Closed(new CloseEventArgs(1006, "", false));
                return;
            }
            OnOpen?.Invoke(this, EventArgs.Empty);
            byte[] buffer = new byte[64 * 1024];
            MemoryStream message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult part = await m_socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (part.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Write(buffer, 0, part.Count);
                    if (part.EndOfMessage)
                    {
                        OnMessage?.Invoke(this, new MessageEventArgs(part.MessageType == WebSocketMessageType.Binary, message.ToArray()));
                        message.SetLength(0);
                    }
                }
                if (m_socket.State == WebSocketState.CloseReceived)
                {
                    await m_socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                Closed(new CloseEventArgs((ushort)(m_socket.CloseStatus ?? WebSocketCloseStatus.Empty), m_socket.CloseStatusDescription, true));
            }
            catch (Exception e) when (e is WebSocketException || e is IOException || e is ObjectDisposedException)
            {
                OnError?.Invoke(this, new ErrorEventArgs("An error has occurred during receiving.", e));
                Closed(new CloseEventArgs(1006, "", false));
            }
        }

        void Closed(CloseEventArgs e)
        {
            UnityStandIn.Engine.EndBackgroundWork();
            OnClose?.Invoke(this, e);
        }
    }
}
