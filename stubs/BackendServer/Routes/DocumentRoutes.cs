// Stands in for the supplier site's document endpoints (WooCommerce + the BO cached-API plugin):
// the V4 cached /orders list with its query forms (gzip-compressed when to_compress=true, as the app's
// GzipService unpacks it), the V3 order, its update (one or in bulk) and its notes. Answers from the site's
// "orders" and "order_notes" collections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    public class DocumentRoutes : IRoutes
    {
        const string V4 = "/wp-json/wc/v1/bo";
        const string V3 = "/wc-api/v3";

        public void Map(WebApplication app)
        {
            app.MapGet(V4 + "/orders", ListOrders);
            app.MapGet(V3 + "/orders/{id:int}", GetOrder);
            app.MapPost(V3 + "/orders/{id:int}", UpdateOrder);
            app.MapPost(V3 + "/orders/bulk", UpdateOrders);
            app.MapGet(V3 + "/orders/{id:int}/notes", ListNotes);
        }

        /// <summary>GET /bo/orders: the filters the app's IWpRestApiCachedApiV4 sends, newest first, paged.</summary>
        static IResult ListOrders(HttpContext context)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var query = context.Request.Query;
            List<JObject> orders;
            lock (site.Sync)
                orders = site.Table("orders").Where(order => Matches(site, order, query)).Select(o => (JObject)o.DeepClone()).ToList();
            orders = orders.OrderByDescending(o => Date(o["created_at"]) ?? DateTime.MinValue).ThenByDescending(o => (int?)o["id"] ?? 0).ToList();

            var limit = int.TryParse(query["limit"], out var l) ? l : 10;
            var page = int.TryParse(query["page"], out var p) && p > 0 ? p : 1;
            if (limit >= 0)
                orders = orders.Skip((page - 1) * limit).Take(limit).ToList();

            var body = Encoding.UTF8.GetBytes(new JObject { ["orders"] = new JArray(orders) }.ToString(Formatting.None));
            if (string.Equals(query["to_compress"], "true", StringComparison.OrdinalIgnoreCase))
            {
                // raw gzip bytes, no Content-Encoding: the app reads the stream and unzips it itself
                using var zipped = new MemoryStream();
                using (var gzip = new GZipStream(zipped, CompressionLevel.Optimal, leaveOpen: true))
                    gzip.Write(body, 0, body.Length);
                return Results.Bytes(zipped.ToArray(), "application/octet-stream");
            }
            return Results.Bytes(body, "application/json");
        }

        static bool Matches(Site site, JObject order, IQueryCollection query)
        {
            foreach (var (key, values) in query)
            {
                var value = values.ToString();
                switch (key)
                {
                    case "customer_id":
                        if (CustomerId(order) != value) return false;
                        break;
                    case "rep_id":
                        if (!IsOfRepresentative(order, value, RepresentativeEmail(site, value))) return false;
                        break;
                    case "status":
                        var statuses = values.SelectMany(v => v.Split(',')).Where(v => v.Length > 0).ToList();
                        if (statuses.Count > 0 && !statuses.Contains((string)order["status"])) return false;
                        break;
                    case "type":
                        if (!string.IsNullOrEmpty(value) && (string)order["document_type"] != value) return false;
                        break;
                    case "id":
                        var ids = values.SelectMany(v => v.Split(',')).Where(v => v.Length > 0).ToList();
                        if (ids.Count > 0 && !ids.Contains((string)order["id"])) return false;
                        break;
                    case "number":
                        if (!string.IsNullOrEmpty(value) && !HasDocumentNumber(order, value)) return false;
                        break;
                    case "created_at_min":
                        if (Date(value) is DateTime min && !(Date(order["created_at"]) >= min)) return false;
                        break;
                    case "created_at_max":
                        if (Date(value) is DateTime max && !(Date(order["created_at"]) < max)) return false;
                        break;
                    case "updated_at_min":
                        if (Date(value) is DateTime updated && !((Date(order["updated_at"]) ?? Date(order["created_at"])) >= updated)) return false;
                        break;
                    default:
                        if (key.StartsWith("custom_fields[") && !MatchesCustomField(order, key, values)) return false;
                        break;
                }
            }
            return true;
        }

        static string CustomerId(JObject order) => (string)order["customer_id"] ?? (string)(order["customer"] as JObject)?["id"];

        /// <summary>
        /// A representative's orders: those the user created (the "Created By" field the app writes, "Name (email)"),
        /// those for the user, or those of a customer the user represents.
        /// </summary>
        static bool IsOfRepresentative(JObject order, string repId, string repEmail)
            => CustomerId(order) == repId || (string)(order["customer"] as JObject)?["representative_id"] == repId
               || (repEmail != null && ((string)order["custom_fields"]?["Created By"])?.EndsWith("(" + repEmail + ")", StringComparison.OrdinalIgnoreCase) == true);

        static string RepresentativeEmail(Site site, string repId)
            => (string)site.Table("users").FirstOrDefault(u => (string)u["id"] == repId)?["email"];

        static bool HasDocumentNumber(JObject order, string number)
            => string.Equals((string)order["document_number"], number, StringComparison.OrdinalIgnoreCase)
               || (order["custom_fields"] as JObject)?.Properties().Any(f => string.Equals((string)f.Value, number, StringComparison.OrdinalIgnoreCase)) == true;

        /// <summary>custom_fields[Name][type][op]=value with op in, contains, &gt;, &lt;, = (a missing field fails).</summary>
        static bool MatchesCustomField(JObject order, string key, Microsoft.Extensions.Primitives.StringValues values)
        {
            var parts = key.Split('[', ']').Where(s => s.Length > 0).ToArray();
            if (parts.Length < 4)
                return true;
            var (name, type, op) = (parts[1], parts[2], parts[3]);
            var field = (string)order["custom_fields"]?[name];
            if (field == null)
                return false;
            if (type == "float")
            {
                var have = decimal.TryParse(field, NumberStyles.Any, CultureInfo.InvariantCulture, out var h) ? h : 0;
                var want = decimal.TryParse(values.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var w) ? w : 0;
                return op switch { ">" => have > want, "<" => have < want, ">=" => have >= want, "<=" => have <= want, _ => have == want };
            }
            return op switch
            {
                "in" => values.SelectMany(v => v.Split(',')).Contains(field),
                "contains" => field.Contains(values.ToString(), StringComparison.OrdinalIgnoreCase),
                _ => field == values.ToString(),
            };
        }

        static DateTime? Date(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return null;
            if (token.Type == JTokenType.Date)
                return ((DateTime)token).ToUniversalTime();
            return Date((string)token);
        }

        static DateTime? Date(string text)
            => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var date) ? date : (DateTime?)null;

        /// <summary>GET /wc-api/v3/orders/{id}: { "order": {...} }.</summary>
        static IResult GetOrder(HttpContext context, int id)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            lock (site.Sync)
            {
                var order = site.Table("orders").FirstOrDefault(o => (int?)o["id"] == id);
                return order == null
                    ? Reply.Error("woocommerce_api_invalid_order_id", "Invalid order ID", 404)
                    : Reply.Json(new JObject { ["order"] = order.DeepClone() });
            }
        }

        /// <summary>
        /// POST /wc-api/v3/orders/{id} ({ "order": {...} }): see <see cref="Update"/>.
        /// </summary>
        static async Task<IResult> UpdateOrder(HttpContext context, int id)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var sent = (await Reply.Body(context))?["order"] as JObject ?? new JObject();
            JObject updated;
            lock (site.Sync)
                updated = Update(site, id, sent);
            if (updated == null)
            {
                return Reply.Error("woocommerce_api_invalid_order_id", "Invalid order ID", 404);
            }
            return Reply.Json(new JObject { ["order"] = updated });
        }

        /// <summary>
        /// POST /wc-api/v3/orders/bulk ({ "orders": [...] }): each order sent updates the stored one with its id (see
        /// <see cref="Update"/>; the app sends the picked documents' pick details); { "orders": [...] } with those updated.
        /// </summary>
        static async Task<IResult> UpdateOrders(HttpContext context)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var sent = (await Reply.Body(context))?["orders"] as JArray ?? new JArray();
            JArray updated;
            lock (site.Sync)
                updated = new JArray(sent.OfType<JObject>().Select(order => Update(site, order.Value<int?>("id") ?? 0, order)).Where(order => order != null));
            return Reply.Json(new JObject { ["orders"] = updated });
        }

        /// <summary>
        /// The stored order with that id updated (a copy), or null when there is none (the caller holds the site's lock):
        /// the fields sent replace the stored ones, except empty ones (null, or the unset date 0001-01-01 the app's models
        /// send), and custom fields are set one by one, the creator kept (line items
        /// are replaced whole, as the app sends them with their partial details and untransferred quantities); a status
        /// change and a customer note are recorded as order notes, as WooCommerce does. The create route calls it too for
        /// an order sent with a stored one's id (a document fulfilled in guided mode).
        /// </summary>
        internal static JObject Update(Site site, int id, JObject sent)
        {
            var order = site.Table("orders").FirstOrDefault(o => (int?)o["id"] == id);
            if (order == null)
                return null;
            var oldStatus = (string)order["status"];
            foreach (var field in sent.Properties().Where(f => f.Name != "id" && f.Value.Type != JTokenType.Null && !(f.Value.Type == JTokenType.Date && (DateTime)f.Value == DateTime.MinValue)))
            {
                if (field.Value is JObject fields && order[field.Name] is JObject stored && field.Name == "custom_fields")
                    stored.Merge(new JObject(fields.Properties().Where(f => f.Name != "Created By" || stored["Created By"] == null)));
                else
                    order[field.Name] = field.Value.DeepClone();
            }
            order["updated_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            var newStatus = (string)order["status"];
            if (newStatus != oldStatus)
                AddNote(site, id, $"Order status changed from {oldStatus} to {newStatus}.", false);
            if (!string.IsNullOrEmpty((string)sent["note"]))
                AddNote(site, id, (string)sent["note"], true);
            return (JObject)order.DeepClone();
        }

        static void AddNote(Site site, int orderId, string text, bool customerNote)
            => site.Table("order_notes").Add(new JObject
            {
                ["id"] = site.NextId("order_notes"),
                ["order_id"] = orderId,
                ["created_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["note"] = text,
                ["customer_note"] = customerNote,
                ["note_attachment"] = "",
            });

        /// <summary>GET /wc-api/v3/orders/{id}/notes: { "order_notes": [...] }, newest first.</summary>
        static IResult ListNotes(HttpContext context, int id)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            List<JObject> notes;
            lock (site.Sync)
                notes = site.Table("order_notes").Where(n => (int?)n["order_id"] == id).Select(n => (JObject)n.DeepClone()).ToList();
            notes = notes.OrderByDescending(n => Date(n["created_at"]) ?? DateTime.MinValue).ToList();
            return Reply.Json(new JObject { ["order_notes"] = new JArray(notes) });
        }


    }
}
