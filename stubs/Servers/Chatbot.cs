// Stand-in of the chatbot service (the KI-Assistent API): the token check. Its characters and
// teams live in the data file ("characters", "teams"), each with the tokens it accepts.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MivenoServers
{
    public partial class ServerStandIn
    {
        private void MapChatbot(WebApplication app)
        {
            app.MapGet("/v1/characters/{id}/validate", ctx => Validate(ctx, "characters", "character_id"));
            app.MapGet("/v1/teams/{id}/validate", ctx => Validate(ctx, "teams", "team_id"));
        }

        /// <summary>GET .../{id}/validate: 200 when the Bearer token is one that character or team accepts.</summary>
        private Task Validate(HttpContext ctx, string list, string idKey)
        {
            string id = ctx.Request.RouteValues["id"] as string;
            JsonObject entry = ChatbotEntry(list, idKey, id);
            if (!Accepts(ctx, entry))
            {
                return Write(ctx, 401, new JsonObject { ["detail"] = "Invalid API key" });
            }
            return Write(ctx, 200, new JsonObject { ["valid"] = true, [idKey] = id });
        }

        /// <summary>The character or team of the data file with that id, or null.</summary>
        private JsonObject ChatbotEntry(string list, string idKey, string id)
        {
            lock (dataLock)
            {
                return (data[list] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(e => Str(e, idKey) == id);
            }
        }

        /// <summary>True when the request's "Authorization: Bearer &lt;token&gt;" is among the entry's tokens.</summary>
        private static bool Accepts(HttpContext ctx, JsonObject entry)
        {
            string header = ctx.Request.Headers["Authorization"];
            if (entry == null || header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            string token = header.Substring(7).Trim();
            return (entry["tokens"] as JsonArray)?.Any(t => t is JsonValue v && v.TryGetValue(out string s) && s == token) == true;
        }
    }
}
