// Stand-in of the chatbot service (the KI-Assistent API): the token check and a character's chat
// stream. Its characters and teams live in the data file ("characters", "teams"), each with the
// tokens it accepts. The replies come from a plain stand-in of the language model that builds
// them from the character and the message; sessions live in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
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
            app.MapPost("/v1/characters/{id}/chat/stream", CharacterChat);
        }

        /// <summary>Session id → the topics talked about so far (the service's own ids).</summary>
        private readonly Dictionary<string, List<string>> chatSessions = new Dictionary<string, List<string>>();

        /// <summary>
        /// POST {message, session_id} with an accepted Bearer token: server-sent events, a "chunk" per
        /// word, then "done" with the full text (gesture tags in [brackets]) and the token usage. An
        /// unknown session_id starts a new session under an id of the service's, sent in X-Session-Id.
        /// </summary>
        private async Task CharacterChat(HttpContext ctx)
        {
            JsonObject character = ChatbotEntry("characters", "character_id", ctx.Request.RouteValues["id"] as string);
            JsonObject body = await ReadBody(ctx.Request);
            string message = (Str(body, "message") ?? "").Trim();
            if (message.Length == 0)
            {
                await Write(ctx, 400, new JsonObject { ["detail"] = "Empty message" });
                return;
            }
            if (!Accepts(ctx, character))
            {
                await Write(ctx, 401, new JsonObject { ["detail"] = "Invalid API key" });
                return;
            }
            string session = Str(body, "session_id");
            List<string> topics;
            lock (chatSessions)
            {
                if (session == null || !chatSessions.ContainsKey(session))
                {
                    session = "sess_" + Guid.NewGuid().ToString("N").Substring(0, 12);
                    chatSessions[session] = new List<string>();
                }
                topics = chatSessions[session];
            }
            string topic = Topic(message);
            string reply = Reply(character, message, topic, topics.LastOrDefault());
            topics.Add(topic);

            ctx.Response.ContentType = "text/event-stream";
            ctx.Response.Headers["X-Session-Id"] = session;
            foreach (Match word in Regex.Matches(reply, @"\S+\s*"))
            {
                await SendEvent(ctx, new JsonObject { ["type"] = "chunk", ["text"] = word.Value });
                await Task.Delay(15);
            }
            int input = topics.Count * 40 + message.Split(' ').Length, output = reply.Split(' ').Length;
            await SendEvent(ctx, new JsonObject { ["type"] = "done", ["full_text"] = reply, ["token_usage"] = Usage(input, output) });
        }

        /// <summary>What a message is about: its last capitalised word after the first, else its longest word.</summary>
        private static string Topic(string message)
        {
            return Regex.Matches(message, @"\b\p{Lu}[\p{L}-]{2,}").Where(m => m.Index > 0).Select(m => m.Value).LastOrDefault()
                   ?? message.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w.Trim('?', '!', '.', ',', '„', '“', '"')).OrderByDescending(w => w.Length).First();
        }

        /// <summary>One server-sent event, flushed at once.</summary>
        private static async Task SendEvent(HttpContext ctx, JsonObject evt)
        {
            await ctx.Response.WriteAsync("data: " + evt.ToJsonString(JsonOptions) + "\n\n");
            await ctx.Response.Body.FlushAsync();
        }

        /// <summary>The token usage of a reply, as the service reports it.</summary>
        private static JsonObject Usage(long input, long output)
        {
            return new JsonObject
            {
                ["provider"] = "miveno-stand-in", ["model"] = "plain-lm",
                ["input_tokens"] = input, ["output_tokens"] = output, ["total_tokens"] = input + output
            };
        }

        /// <summary>
        /// The language model's stand-in: greets back, takes up a question or a statement about its
        /// topic in the character's role, and names the gesture fitting each part.
        /// </summary>
        private static string Reply(JsonObject character, string message, string topic, string earlierTopic)
        {
            string name = Str(character, "name");
            string description = Str(character, "description") ?? "";
            string role = description.Split(',')[0];
            if (Regex.IsMatch(message, @"^(hallo|hi|hey|moin|servus|guten (morgen|tag|abend))\b", RegexOptions.IgnoreCase))
            {
                return "[Freuen] Hallo, ich bin " + name + ", " + description + ". Worüber möchtest du sprechen?";
            }
            string earlier = earlierTopic != null && earlierTopic != topic ? " Eben ging es um " + earlierTopic + ", jetzt also um " + topic + "." : "";
            if (message.EndsWith("?"))
            {
                return "[Nachdenken] Du fragst: „" + message + "“" + earlier + " Als " + role + " gehe ich das mit dir Schritt für Schritt an. "
                       + "[Zeigen] Was weißt du schon über " + topic + "?";
            }
            return "[Nicken] „" + message + "“, verstehe." + earlier + " Als " + role + " finde ich " + topic + " spannend. Erzähl mir mehr darüber!";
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
            string token = BearerToken(ctx);
            if (entry == null || token == null)
            {
                return false;
            }
            return (entry["tokens"] as JsonArray)?.Any(t => t is JsonValue v && v.TryGetValue(out string s) && s == token) == true;
        }
    }
}
