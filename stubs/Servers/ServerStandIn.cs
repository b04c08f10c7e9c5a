// Stand-in of the app's backend servers: the host that serves every stand-in on 127.0.0.1, one
// port (the stream relay on a second, TLS port). Tests start it in-process; Program runs it from the command line.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MivenoServers
{
    /// <summary>
    /// The server stand-ins on http://127.0.0.1:&lt;port&gt;. Port 0 picks a free port; Url tells
    /// which. Data is read from and changes are written to the given JSON file.
    /// </summary>
    public partial class ServerStandIn : IDisposable
    {
        /// <summary>JSON written as is (a quote inside a string is \", not \u0022).</summary>
        private static readonly JsonSerializerOptions JsonOptions =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly int port;
        private readonly string dataFile;
        private WebApplication app;

        /// <summary>The data file shipped beside the program (the output copy of data.json).</summary>
        public static string DefaultDataFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "data.json"); }
        }

        /// <summary>"http://127.0.0.1:&lt;port&gt;", the real port once started.</summary>
        public string Url { get; private set; }

        public ServerStandIn(int port, string dataFile)
        {
            this.port = port;
            this.dataFile = Path.GetFullPath(dataFile ?? DefaultDataFile);
            Url = "http://127.0.0.1:" + port;
        }

        public void Start()
        {
            LoadData();
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(
                new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.Listen(IPAddress.Loopback, port);
                o.Listen(IPAddress.Loopback, RelayPort, l => l.UseHttps(LocalCertificateAuthority.IssueFor127001()));
            });
            app = builder.Build();
            MapSpeech(app);
            MapRelay(app);
            MapBackend(app);
            MapMedia(app);
            MapChatbot(app);
            MapChatbotTeams(app);
            app.MapFallback(ctx => Write(ctx, 404, new JsonObject { ["message"] = "Not found." }));
            try
            {
                app.StartAsync().GetAwaiter().GetResult();
            }
            catch (IOException e) when (RelayPort != 0 && e.Message.Contains(":" + RelayPort))
            {
                // Another server holds the relay's port: this one takes a free port (printed by Program).
                Console.Error.WriteLine(e.Message + " The stream relay takes a free port.");
                ((IDisposable)app).Dispose();
                RelayPort = 0;
                Start();
                return;
            }
            Url = app.Urls.First(u => u.StartsWith("http:"));
            RelayPort = new Uri(app.Urls.First(u => u.StartsWith("https:"))).Port;
        }

        public void Stop()
        {
            if (app == null)
            {
                return;
            }
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
            app = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Writes a JSON reply with the given status.</summary>
        private static Task Write(HttpContext ctx, int status, JsonNode body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            return ctx.Response.WriteAsync(body.ToJsonString(JsonOptions), Encoding.UTF8);
        }

        /// <summary>The request body as a JSON object, or null when it is not one.</summary>
        private static async Task<JsonObject> ReadBody(HttpRequest request)
        {
            using (StreamReader reader = new StreamReader(request.Body, Encoding.UTF8))
            {
                try
                {
                    return JsonNode.Parse(await reader.ReadToEndAsync()) as JsonObject;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>Leaves signals (Ctrl+C, SIGTERM) to the process: the host does not catch them.</summary>
        private class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }
    }
}
