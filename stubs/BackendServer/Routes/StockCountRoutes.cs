// Stands in for the supplier site's stock-take plugin (IWpRestApiStockCountV1 under /wp-json/wc/v1):
// stock count events listed, created, updated (cancel, end, approve; each update kept in
// "stock_take_event_updates"), their counted items posted in bulk and listed; and the WordPress media
// upload (/wp-json/wp/v2/media) the count's damaged-item photos go through, served back under
// /wp-content/uploads. Collections: "stock_take_events", "stock_take_event_items", "media".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    /// <summary>
    /// Keeps stock-take events, their items and uploaded media as JSON records in the site's
    /// in-memory tables, changed only under site.Sync and answered as deep copies, while the media
    /// routes imitate just part of WordPress's.
    /// </summary>
    public class StockCountRoutes : IRoutes
    {
        const string V1 = "/wp-json/wc/v1/stock_take_events";

        public void Map(WebApplication app)
        {
            app.MapGet(V1, ListEvents);
            app.MapPost(V1, Task<IResult> (HttpContext context) => CreateEvent(context));
            app.MapGet(V1 + "/order_prompt_history", () => Reply.Json(new JArray()));
            app.MapPost(V1 + "/{id:int}", UpdateEvent);
            app.MapGet(V1 + "/{id:int}/items", ListItems);
            app.MapPost(V1 + "/{id:int}/items/bulk", PostItems);
            app.MapPost("/wp-json/wp/v2/media", Task<IResult> (HttpContext context) => UploadMedia(context));
            app.MapGet("/wp-content/uploads/{name}", GetMedia);
        }

        static string Now => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

        /// <summary>GET stock_take_events[?branch_id=]: every event, or a branch's.</summary>
        static IResult ListEvents(HttpContext context)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var branch = context.Request.Query["branch_id"].ToString();
            JArray events;
            lock (site.Sync)
                events = new JArray(site.Table("stock_take_events").Where(e => branch == "" || (string)e["branch_id"] == branch).Select(e => e.DeepClone()));
            return Reply.Json(events);
        }

        /// <summary>POST stock_take_events: a new event, started now unless the app sends a status.</summary>
        static async Task<IResult> CreateEvent(HttpContext context)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var sent = await Body<JObject>(context);
            if ((int?)sent["branch_id"] is not int branch || branch <= 0)
            {
                return Reply.Error("stock_take_invalid_branch", "A branch is required.", 400);
            }
            JObject created;
            lock (site.Sync)
            {
                sent["id"] = site.NextId("stock_take_events");
                if (string.IsNullOrEmpty((string)sent["status"]))
                    sent["status"] = "started";
                sent["started_at"] = Now;
                site.Table("stock_take_events").Add(sent);
                site.Table("stock_take_event_updates").Add(new JObject { ["event_id"] = sent["id"], ["status"] = sent["status"], ["at"] = Now });
                created = (JObject)sent.DeepClone();
            }
            return Reply.Json(created);
        }

        /// <summary>POST stock_take_events/{id}: the sent fields replace the stored ones; the update is kept.</summary>
        static async Task<IResult> UpdateEvent(HttpContext context, int id)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var sent = await Body<JObject>(context);
            JObject updated;
            lock (site.Sync)
            {
                var stored = site.Table("stock_take_events").FirstOrDefault(e => (int?)e["id"] == id);
                if (stored != null)
                {
                    foreach (var field in sent.Properties().Where(f => f.Name != "id" && f.Name != "started_at"))
                        stored[field.Name] = field.Value.DeepClone();
                    site.Table("stock_take_event_updates").Add(new JObject { ["event_id"] = id, ["status"] = stored["status"], ["at"] = Now });
                }
                updated = (JObject)stored?.DeepClone();
            }
            if (updated == null)
                return Reply.Error("stock_take_invalid_id", "Invalid stock take event ID.", 404);
            else
                return Reply.Json(updated);
        }

        /// <summary>GET stock_take_events/{id}/items.</summary>
        static IResult ListItems(HttpContext context, int id)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            JArray items;
            lock (site.Sync)
                items = new JArray(site.Table("stock_take_event_items").Where(i => (int?)i["event_id"] == id).Select(i => i.DeepClone()));
            return Reply.Json(items);
        }

        /// <summary>
        /// POST stock_take_events/{id}/items/bulk: items with an id update theirs (or are removed when to_delete),
        /// the others are added; the stored items of the event come back.
        /// </summary>
        static async Task<IResult> PostItems(HttpContext context, int id)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var sent = await Body<JArray>(context);
            JArray stored;
            lock (site.Sync)
            {
                if (!site.Table("stock_take_events").Any(e => (int?)e["id"] == id))
                    stored = null;
                else
                {
                    var items = site.Table("stock_take_event_items");
                    foreach (JObject item in sent)
                    {
                        item["event_id"] = id;
                        var existing = (int?)item["id"] is int itemId ? items.FirstOrDefault(i => (int?)i["id"] == itemId) : null;
                        if (existing != null && (bool?)item["to_delete"] == true)
                            items.Remove(existing);
                        else if (existing != null)
                            existing.Merge(item);
                        else
                        {
                            item["id"] = site.NextId("stock_take_event_items");
                            items.Add(item);
                        }
                    }
                    stored = new JArray(items.Where(i => (int?)i["event_id"] == id).Select(i => i.DeepClone()));
                }
            }
            if (stored == null)
                return Reply.Error("stock_take_invalid_id", "Invalid stock take event ID.", 404);
            else
                return Reply.Json(stored);
        }

        /// <summary>POST /wp-json/wp/v2/media (multipart, field "file"): kept under the uploads folder; { id, source_url }.</summary>
        static async Task<IResult> UploadMedia(HttpContext context)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            // Only the multipart field "file" is read; WordPress also accepts a raw request body
            // with a Content-Disposition header, which this stub answers with the no-data error.
            var form = await context.Request.ReadFormAsync();
            var file = form.Files["file"];
            if (file == null || file.Length == 0)
            {
                return Reply.Error("rest_upload_no_data", "No data supplied.", 400);
            }
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            JObject media;
            lock (site.Sync)
            {
                var mediaId = site.NextId("media");
                // The stored name is the media id plus the sent file name, whereas WordPress keeps
                // the sanitized name and adds a numeric suffix only when that name is already
                // taken.
                var name = mediaId + "-" + Path.GetFileName(file.FileName);
                media = new JObject
                {
                    ["id"] = mediaId,
                    ["source_url"] = $"https://{context.Request.Host.Host}/wp-content/uploads/{name}",
                    ["file"] = name,
                    ["length"] = bytes.Length,
                    ["content"] = Convert.ToBase64String(bytes.ToArray()),
                };
                site.Table("media").Add(media);
                // The reply holds only id and source_url, where WordPress returns the whole
                // attachment record.
                media = new JObject { ["id"] = mediaId, ["source_url"] = media["source_url"] };
            }
            return Reply.Json(media, 201);
        }

        static IResult GetMedia(HttpContext context, string name)
        {
            var site = Site.For(context);
            if (site == null)
                return Results.NotFound();
            string content;
            lock (site.Sync)
                content = (string)site.Table("media").FirstOrDefault(m => (string)m["file"] == name)?["content"];
            // Any name not ending in .pdf is sent as image/jpeg, whereas a real web server picks
            // the type from each file's own extension.
            var type = name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : "image/jpeg";
            return content == null ? Results.NotFound() : Results.Bytes(Convert.FromBase64String(content), type);
        }

        static async Task<T> Body<T>(HttpContext context) where T : JToken, new() => await Reply.Body(context) as T ?? new T();
    }
}
