// Stand-in of the browser-stream relay: a secure WebSocket server on 127.0.0.1 (its own port,
// certificate from LocalCertificateAuthority). A connection to /ws/ws{N} needs a token (query
// `token`, a JWT whose payload has a userId claim; the signature is not checked, since the app's
// sender and the viewer pages sign with different keys). Each binary frame one socket sends goes to
// the other sockets on the same path; pings are answered. Frames are counted per path.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MivenoServers
{
    public partial class ServerStandIn
    {
        private static readonly Regex RelayPath = new Regex(@"^ws\d+$");

        /// <summary>Path → its open sockets, each with the lock that keeps its sends one at a time.</summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<WebSocket, SemaphoreSlim>> relaySockets =
            new ConcurrentDictionary<string, ConcurrentDictionary<WebSocket, SemaphoreSlim>>();
        private readonly ConcurrentDictionary<string, long> relayFrames = new ConcurrentDictionary<string, long>();
        /// <summary>Cancelled when the server stops, so open sockets do not hold the stop up.</summary>
        private CancellationToken relayStopping;

        /// <summary>The relay's port, set before Start (0 picks a free one); the real port once started.</summary>
        public int RelayPort { get; set; }

        /// <summary>The address the app's stream setting takes: "wss://127.0.0.1:&lt;relay port&gt;/ws/".</summary>
        public string RelayUrl
        {
            get { return "wss://127.0.0.1:" + RelayPort + "/ws/"; }
        }

        /// <summary>The binary frames relayed on a path ("ws1") so far.</summary>
        public long RelayedFrames(string path)
        {
            return relayFrames.TryGetValue(path, out long count) ? count : 0;
        }

        private void MapRelay(WebApplication app)
        {
            relayStopping = app.Lifetime.ApplicationStopping;
            app.UseWebSockets();
            app.Map("/ws/{path}", Relay);
        }

        private async Task Relay(HttpContext ctx)
        {
            string path = (string)ctx.Request.RouteValues["path"];
            if (ctx.Connection.LocalPort != RelayPort || !ctx.WebSockets.IsWebSocketRequest || !RelayPath.IsMatch(path))
            {
                await Write(ctx, 400, Message("WebSocket on /ws/ws{N} of the relay only."));
                return;
            }
            string user = TokenUserId(ctx.Request.Query["token"]);
            if (user == null)
            {
                await Write(ctx, 401, Message("A token with a userId claim is required."));
                return;
            }
            ConcurrentDictionary<WebSocket, SemaphoreSlim> peers =
                relaySockets.GetOrAdd(path, _ => new ConcurrentDictionary<WebSocket, SemaphoreSlim>());
            using (WebSocket socket = await ctx.WebSockets.AcceptWebSocketAsync())
            {
                peers[socket] = new SemaphoreSlim(1);
                Console.WriteLine("relay /ws/" + path + ": " + user + " connected (" + peers.Count + " on the path)");
                try
                {
                    await Forward(path, socket, peers);
                }
                catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException)
                {
                }
                finally
                {
                    peers.TryRemove(socket, out _);
                    Console.WriteLine("relay /ws/" + path + ": " + user + " left after " + RelayedFrames(path) + " frames on the path");
                }
            }
        }

        /// <summary>Reads the socket's messages until it closes; binary ones go to the path's other sockets.</summary>
        private async Task Forward(string path, WebSocket socket, ConcurrentDictionary<WebSocket, SemaphoreSlim> peers)
        {
            byte[] buffer = new byte[64 * 1024];
            MemoryStream message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult part = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), relayStopping);
                if (part.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return;
                }
                message.Write(buffer, 0, part.Count);
                if (!part.EndOfMessage)
                {
                    continue;
                }
                byte[] frame = message.ToArray();
                message.SetLength(0);
                if (part.MessageType != WebSocketMessageType.Binary)
                {
                    continue;
                }
                long count = relayFrames.AddOrUpdate(path, 1, (_, n) => n + 1);
                int viewers = 0;
                foreach (var other in peers)
                {
                    if (other.Key == socket || other.Key.State != WebSocketState.Open)
                    {
                        continue;
                    }
                    viewers++;
                    await other.Value.WaitAsync();
                    try
                    {
                        await other.Key.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None);
                    }
                    catch (Exception e) when (e is WebSocketException || e is IOException)
                    {
                    }
                    finally
                    {
                        other.Value.Release();
                    }
                }
                if (count % 10 == 0)
                {
                    Console.WriteLine("relay /ws/" + path + ": " + count + " frames (last " + frame.Length + " bytes to " + viewers + " viewers)");
                }
            }
        }

        /// <summary>The userId claim of a JWT's payload, or null when there is none.</summary>
        private static string TokenUserId(string token)
        {
            string[] parts = (token ?? "").Split('.');
            if (parts.Length != 3)
            {
                return null;
            }
            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                using (JsonDocument json = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload))))
                {
                    return json.RootElement.TryGetProperty("userId", out JsonElement id) && id.ValueKind == JsonValueKind.String
                        && id.GetString().Length > 0 ? id.GetString() : null;
                }
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException)
            {
                return null;
            }
        }
    }
}
