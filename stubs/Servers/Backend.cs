// Stand-in of the app's backend servers: the backend API the app calls through BackendUtility
// (version check, login, user lookup, registration, user settings). Users and registration codes
// live in the data file; login tokens live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MivenoServers
{
    public partial class ServerStandIn
    {
        private static readonly string[] PatchableKeys = { "userSettings", "Username", "email" };

        private readonly object dataLock = new object();
        /// <summary>Login token → user id.</summary>
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private JsonObject data;

        private JsonArray Users
        {
            get { return (JsonArray)data["users"]; }
        }

        private void LoadData()
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        }

        /// <summary>Writes the data back to the data file; the caller holds dataLock.</summary>
        private void SaveData()
        {
            File.WriteAllText(dataFile, data.ToJsonString(new JsonSerializerOptions(JsonOptions) { WriteIndented = true }));
        }

        private void MapBackend(WebApplication app)
        {
            app.MapGet("/api/version", ctx => Write(ctx, 200,
                new JsonObject { ["Error"] = false, ["version"] = Str(data, "version") }));
            app.MapPost("/api/login", Login);
            app.MapGet("/api/users", FindUsers);
            app.MapPost("/api/users", Register);
            app.MapPatch("/api/users/{id}", PatchUser);
        }

        /// <summary>LoginData {username, password}; username is the e-mail or the Username.</summary>
        private async Task Login(HttpContext ctx)
        {
            JsonObject body = await ReadBody(ctx.Request);
            string name = Str(body, "username");
            JsonObject user;
            lock (dataLock)
            {
                user = Users.OfType<JsonObject>().FirstOrDefault(
                    u => Same(Str(u, "email"), name) || Same(Str(u, "Username"), name));
            }
            if (user == null || Str(body, "password") == null || Str(body, "password") != Str(user, "password"))
            {
                await Write(ctx, 401, new JsonObject { ["code"] = 401, ["message"] = "Invalid credentials." });
                return;
            }
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            lock (tokens)
            {
                tokens[token] = Str(user, "id");
            }
            await Write(ctx, 200, new JsonObject { ["token"] = token });
        }

        /// <summary>GET /api/users?page=1&amp;email=X: a hydra list of the users with that e-mail.</summary>
        private async Task FindUsers(HttpContext ctx)
        {
            if (TokenUser(ctx) == null)
            {
                await Write(ctx, 401, new JsonObject { ["code"] = 401, ["message"] = "Invalid or missing token." });
                return;
            }
            string email = ctx.Request.Query["email"];
            JsonArray members;
            lock (dataLock)
            {
                members = new JsonArray(Users.OfType<JsonObject>()
                    .Where(u => email == null || Same(Str(u, "email"), email)).Select(UserData).ToArray());
            }
            await Write(ctx, 200, new JsonObject { ["hydra:member"] = members, ["hydra:totalItems"] = members.Count });
        }

        /// <summary>RegisterData {Username, email, plainPassword, isActive, code, roles}.</summary>
        private async Task Register(HttpContext ctx)
        {
            JsonObject body = await ReadBody(ctx.Request);
            string email = Str(body, "email");
            string code = Str(body, "code");
            int status;
            JsonNode reply;
            lock (dataLock)
            {
                if (new[] { "Username", "email", "plainPassword", "code" }.Any(k => string.IsNullOrEmpty(Str(body, k))))
                {
                    status = 400;
                    reply = Message("Username, email, plainPassword and code are required.");
                }
                else if (!((JsonArray)data["registrationCodes"]).Any(c => c != null && c.GetValue<string>() == code))
                {
                    status = 400;
                    reply = Message("Invalid registration code.");
                }
                else if (Users.OfType<JsonObject>().Any(u => Same(Str(u, "email"), email)))
                {
                    status = 422;
                    reply = Message("email: This e-mail is already registered.");
                }
                else
                {
                    int lastId = Users.OfType<JsonObject>().Select(u => int.TryParse(Str(u, "id"), out int n) ? n : 0)
                        .DefaultIfEmpty(0).Max();
                    bool active = body["isActive"] is JsonValue flag && flag.TryGetValue(out bool b) && b;
                    JsonObject user = new JsonObject
                    {
                        ["id"] = (lastId + 1).ToString(),
                        ["Username"] = Str(body, "Username"),
                        ["email"] = email,
                        ["password"] = Str(body, "plainPassword"),
                        ["roles"] = new JsonArray("ROLE_USER"),
                        ["isActive"] = active ? "true" : "false",
                        ["userSettings"] = ""
                    };
                    Users.Add(user);
                    SaveData();
                    status = 201;
                    reply = UserData(user);
                }
            }
            await Write(ctx, status, reply);
        }

        /// <summary>
        /// PATCH /api/users/{id}, a merge patch of userSettings, Username and email. BackendUtility
        /// sends no Authorization header, so none is needed; one that is sent must be that user's token.
        /// </summary>
        private async Task PatchUser(HttpContext ctx)
        {
            string id = ctx.Request.RouteValues["id"] as string;
            bool hasAuthorization = ctx.Request.Headers.ContainsKey("Authorization");
            string caller = TokenUser(ctx);
            JsonObject body = await ReadBody(ctx.Request);
            int status;
            JsonNode reply;
            lock (dataLock)
            {
                JsonObject user = Users.OfType<JsonObject>().FirstOrDefault(u => Str(u, "id") == id);
                string email = Str(body, "email");
                if (hasAuthorization && caller == null)
                {
                    status = 401;
                    reply = new JsonObject { ["code"] = 401, ["message"] = "Invalid token." };
                }
                else if (user == null)
                {
                    status = 404;
                    reply = Message("User not found.");
                }
                else if (hasAuthorization && caller != id)
                {
                    status = 403;
                    reply = Message("Access denied.");
                }
                else if (body == null || PatchableKeys.Any(k => body.ContainsKey(k) && Str(body, k) == null))
                {
                    status = 400;
                    reply = Message("Body must be a JSON object whose userSettings, Username and email are strings.");
                }
                else if (email != null && Users.OfType<JsonObject>().Any(u => u != user && Same(Str(u, "email"), email)))
                {
                    status = 422;
                    reply = Message("email: This e-mail is already registered.");
                }
                else
                {
                    foreach (string key in PatchableKeys.Where(body.ContainsKey))
                    {
                        user[key] = Str(body, key);
                    }
                    SaveData();
                    status = 200;
                    reply = UserData(user);
                }
            }
            await Write(ctx, status, reply);
        }

        /// <summary>The user id of the request's "Authorization: Bearer &lt;token&gt;", or null.</summary>
        private string TokenUser(HttpContext ctx)
        {
            string token = BearerToken(ctx);
            if (token == null)
            {
                return null;
            }
            lock (tokens)
            {
                return tokens.TryGetValue(token, out string userId) ? userId : null;
            }
        }

        /// <summary>The token of the request's "Authorization: Bearer &lt;token&gt;", or null.</summary>
        private static string BearerToken(HttpContext ctx)
        {
            string header = ctx.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return header.Substring(7).Trim();
        }

        /// <summary>The app's UserData keys of a stored user (never the password).</summary>
        private static JsonObject UserData(JsonObject user)
        {
            return new JsonObject
            {
                ["id"] = Str(user, "id"),
                ["Username"] = Str(user, "Username"),
                ["email"] = Str(user, "email"),
                ["roles"] = user["roles"]?.DeepClone() ?? new JsonArray(),
                ["isActive"] = Str(user, "isActive"),
                ["userSettings"] = Str(user, "userSettings") ?? ""
            };
        }

        private static JsonObject Message(string text)
        {
            return new JsonObject { ["message"] = text };
        }

        /// <summary>The string under key, or null when missing or not a string.</summary>
        private static string Str(JsonObject obj, string key)
        {
            return obj != null && obj[key] is JsonValue value && value.TryGetValue(out string text) ? text : null;
        }

        private static bool Same(string a, string b)
        {
            return a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
