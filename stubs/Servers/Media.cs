// Stand-in of the app's backend servers: the media endpoints (the whiteboards' and the file list's
// media objects) and the files themselves. Items live in the data file's "media" list; uploads are
// stored in the "media" folder beside the data file, samples ship in the one beside the program.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;

namespace MivenoServers
{
    public partial class ServerStandIn
    {
        private JsonArray MediaItems
        {
            get { return (JsonArray)(data["media"] ?? (data["media"] = new JsonArray())); }
        }

        private string UploadFolder
        {
            get { return Path.Combine(Path.GetDirectoryName(dataFile), "media"); }
        }

        private void MapMedia(WebApplication app)
        {
            app.MapGet("/api/media", ListMedia);
            app.MapGet("/api/media/{id}", GetMedia);
            app.MapPost("/api/media", UploadMedia);
            app.MapGet("/media/{name}", GetFile);
        }

        /// <summary>GET /api/media: the hydra list of all media objects.</summary>
        private Task ListMedia(HttpContext ctx)
        {
            JsonArray members;
            lock (dataLock)
            {
                members = new JsonArray(MediaItems.OfType<JsonObject>().Select(MediaData).ToArray());
            }
            return Write(ctx, 200, new JsonObject { ["hydra:member"] = members, ["hydra:totalItems"] = members.Count });
        }

        /// <summary>GET /api/media/{id}: one media object, {"@id", "contentUrl"} with the file's path.</summary>
        private Task GetMedia(HttpContext ctx)
        {
            string id = ctx.Request.RouteValues["id"] as string;
            JsonObject item;
            lock (dataLock)
            {
                item = MediaItems.OfType<JsonObject>().FirstOrDefault(m => m["id"]?.ToString() == id);
            }
            return item == null ? Write(ctx, 404, Message("Media not found.")) : Write(ctx, 200, MediaData(item));
        }

        /// <summary>POST /api/media, multipart with the part "file": stores it and answers 201 with the new item.</summary>
        private async Task UploadMedia(HttpContext ctx)
        {
            IFormFile file = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files["file"] : null;
            string name = Path.GetFileName(file?.FileName ?? "");
            if (file == null || name.Length == 0)
            {
                await Write(ctx, 400, Message("A multipart part \"file\" with a file name is required."));
                return;
            }
            JsonObject item;
            lock (dataLock)
            {
                int id = MediaItems.OfType<JsonObject>().Select(m => (int)m["id"]).DefaultIfEmpty(0).Max() + 1;
                if (FilePath(name) != null)
                {
                    name = id + "_" + name;
                }
                Directory.CreateDirectory(UploadFolder);
                using (FileStream stream = File.Create(Path.Combine(UploadFolder, name)))
                {
                    file.CopyTo(stream);
                }
                item = new JsonObject { ["id"] = id, ["contentUrl"] = "media/" + name };
                MediaItems.Add(item);
                SaveData();
            }
            await Write(ctx, 201, MediaData(item));
        }

        /// <summary>GET /media/{name}: the file, uploaded or sample.</summary>
        private async Task GetFile(HttpContext ctx)
        {
            string path = FilePath(ctx.Request.RouteValues["name"] as string);
            if (path == null)
            {
                await Write(ctx, 404, Message("File not found."));
                return;
            }
            if (!new FileExtensionContentTypeProvider().TryGetContentType(path, out string type))
            {
                type = "application/octet-stream";
            }
            ctx.Response.ContentType = type;
            await ctx.Response.SendFileAsync(path);
        }

        /// <summary>The stored file of that name (uploads first, then the samples), or null.</summary>
        private string FilePath(string name)
        {
            name = Path.GetFileName(name ?? "");
            return new[] { UploadFolder, Path.Combine(System.AppContext.BaseDirectory, "media") }
                .Select(folder => Path.Combine(folder, name)).FirstOrDefault(p => name.Length > 0 && File.Exists(p));
        }

        private static JsonObject MediaData(JsonObject item)
        {
            return new JsonObject { ["@id"] = "/api/media/" + item["id"], ["contentUrl"] = item["contentUrl"]?.DeepClone() };
        }
    }
}
