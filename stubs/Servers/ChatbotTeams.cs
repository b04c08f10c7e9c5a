// Stand-in of the chatbot service's teams (the KI-Assistent API): a team's info, and a question
// answered by the team as server-sent events, one turn per member of its roster in order. Each
// turn comes from a plain stand-in of the language model that builds it from the question, the
// member's role and the turns before it.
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
        private void MapChatbotTeams(WebApplication app)
        {
            app.MapGet("/v1/teams/{id}", TeamInfo);
            app.MapPost("/v1/teams/{id}/chat/stream", TeamChat);
        }

        /// <summary>GET /v1/teams/{id} with an accepted Bearer token: the team and its roster, without its tokens.</summary>
        private Task TeamInfo(HttpContext ctx)
        {
            JsonObject team = Team(ctx);
            if (team == null || !Accepts(ctx, team))
            {
                return TeamRefused(ctx, team);
            }
            team.Remove("tokens");
            return Write(ctx, 200, team);
        }

        /// <summary>
        /// POST {team_id, message, session_id, ...} with an accepted Bearer token: for each member in
        /// roster order turn_start, a "chunk" per word and turn_end with the full text (gesture tags in
        /// [brackets]) and the turn's token usage; then all_done with the total usage and [DONE].
        /// </summary>
        private async Task TeamChat(HttpContext ctx)
        {
            JsonObject team = Team(ctx);
            JsonObject body = await ReadBody(ctx.Request);
            string question = (Str(body, "message") ?? "").Trim();
            if (team == null || !Accepts(ctx, team))
            {
                await TeamRefused(ctx, team);
                return;
            }
            if (question.Length == 0)
            {
                await Write(ctx, 400, new JsonObject { ["detail"] = "Empty message" });
                return;
            }

            ctx.Response.ContentType = "text/event-stream";
            await ctx.Response.WriteAsync(": ping\n\n");
            List<JsonObject> roster = (team["members"] as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();
            var earlier = new List<JsonObject>();
            string topic = Topic(question);
            long input = 0, output = 0;
            foreach (JsonObject member in roster)
            {
                string id = Str(member, "character_id"), name = Str(member, "name"), role = Str(member, "role");
                await SendEvent(ctx, new JsonObject { ["type"] = "turn_start", ["character_id"] = id, ["name"] = name, ["role"] = role, ["round"] = 1 });
                string text = TeamTurn(question, topic, member, earlier, earlier.Count == roster.Count - 1);
                foreach (Match word in Regex.Matches(text, @"\S+\s*"))
                {
                    await SendEvent(ctx, new JsonObject { ["type"] = "chunk", ["character_id"] = id, ["text"] = word.Value });
                    await Task.Delay(10);
                }
                long turnInput = question.Split(' ').Length + earlier.Count * 30, turnOutput = text.Split(' ').Length;
                input += turnInput;
                output += turnOutput;
                await SendEvent(ctx, new JsonObject
                {
                    ["type"] = "turn_end", ["character_id"] = id, ["name"] = name, ["role"] = role, ["round"] = 1,
                    ["full_text"] = text, ["token_usage"] = Usage(turnInput, turnOutput)
                });
                earlier.Add(member);
            }
            await SendEvent(ctx, new JsonObject { ["type"] = "all_done", ["token_usage"] = Usage(input, output) });
            await ctx.Response.WriteAsync("data: [DONE]\n\n");
        }

        /// <summary>
        /// The language model's stand-in for one member: the first takes up the question in its role,
        /// each next one answers the one before, and the last of several sums the roles up.
        /// </summary>
        private static string TeamTurn(string question, string topic, JsonObject member, List<JsonObject> earlier, bool last)
        {
            string role = Str(member, "role");
            if (earlier.Count == 0)
            {
                return "[Nachdenken] Ich beginne in meiner Rolle „" + role + "“: Du fragst „" + question + "“. Bei " + topic
                       + " schaue ich zuerst darauf, was diese Rolle dazu beitragen kann.";
            }
            JsonObject before = earlier[earlier.Count - 1];
            if (last && earlier.Count > 1)
            {
                return "[Zeigen] In meiner Rolle „" + role + "“ fasse ich zusammen: " + string.Join(" und ", earlier.Select(m => Str(m, "name")))
                       + " haben " + topic + " aus den Rollen „" + string.Join("“ und „", earlier.Select(m => Str(m, "role"))) + "“ betrachtet.";
            }
            return "[Nicken] " + Str(before, "name") + " hat " + topic + " in der Rolle „" + Str(before, "role") + "“ erklärt. In meiner Rolle „"
                   + role + "“ ergänze ich: Zu „" + question + "“ gehört auch dieser Blick.";
        }

        /// <summary>The team named by the route, as a copy, or null.</summary>
        private JsonObject Team(HttpContext ctx)
        {
            JsonObject team = ChatbotEntry("teams", "team_id", ctx.Request.RouteValues["id"] as string);
            lock (dataLock)
            {
                return team?.DeepClone() as JsonObject;
            }
        }

        /// <summary>404 for an unknown team, else 401 as the token check answers.</summary>
        private static Task TeamRefused(HttpContext ctx, JsonObject team)
        {
            return team == null
                ? Write(ctx, 404, Message("Team not found."))
                : Write(ctx, 401, new JsonObject { ["detail"] = "Invalid API key" });
        }
    }
}
