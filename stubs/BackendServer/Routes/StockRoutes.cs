// Stands in for the supplier site's stock endpoints (WooCommerce V3 orders, the bo cached API V4 products) that
// the Inventory app's stock in / stock out jobs reach: posting an order stores it in "orders", numbers it and
// moves the stock it names on the products' per-branch inventory; products are looked up by id, sku, barcode,
// search text, category or page; the catalog's categories, trade agreements, price book and visibilities.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    public class StockRoutes : IRoutes
    {
        /// <summary>Statuses that add the lines to the order's "To Branch", as the app's cloud settings list them.</summary>
        static readonly string[] Increasing = { "goods-received", "stock-receive", "sales-return-confirmed", "transfer-received" };

        /// <summary>Statuses that take the lines from the order's "From Branch".</summary>
        static readonly string[] Decreasing = { "stock-issue", "completed-pickup", "transfer-note", "transfer-received", "do-delivered" };

        public void Map(WebApplication app)
        {
            app.MapPost("/wc-api/v3/orders", async Task<IResult> (HttpContext context) => CreateOrder(context, await Reply.Body(context) as JObject));
            app.MapGet("/wp-json/wc/v1/bo/products", (HttpContext context) => GetProducts(context));
            app.MapGet("/wc-api/v3/products/categories", (HttpContext context) => GetCategories(context));
            app.MapGet("/wp-json/wc/v1/bo/trade-agreements", (HttpContext context) => List(context, "trade_agreements", false));
            app.MapGet("/wp-admin/bo-plugins/bo-api-cache/", (HttpContext context) => List(context, context.Request.Query["endpoint"], true));
        }

        static IResult CreateOrder(HttpContext context, JObject body)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            if (!(body?["order"] is JObject order))
                return Reply.Error("woocommerce_api_missing_order_data", "No order data specified to create order", 400);

            lock (site.Sync)
            {
                // an order sent with a stored one's id (a document fulfilled in guided mode) updates it and moves its stock
                if (order.Value<int?>("id") is int sentId && sentId > 0 && DocumentRoutes.Update(site, sentId, order) is JObject updated)
                {
                    MoveStock(site, updated);
                    return Reply.Json(new JObject { ["order"] = updated });
                }
                var id = (int)site.NextId("orders");
                order["id"] = id;
                order["document_number"] = order.Value<string>("document_number") ?? $"SO-{id:D5}";
                order["created_at"] = order["updated_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                var lineId = id * 100;
                foreach (var line in order["line_items"] as JArray ?? new JArray())
                {
                    if (line.Value<int?>("id") == null)
                        line["id"] = ++lineId;
                }
                MoveStock(site, order);
                site.Table("orders").Add(order);
                return Reply.Json(new JObject { ["order"] = order });
            }
        }

        /// <summary>
        /// Adds each line's quantity to the "To Branch" inventory (status in <see cref="Increasing"/>) and takes it
        /// from the "From Branch" one (status in <see cref="Decreasing"/>), on the variation the line names (its
        /// product_id, or the parent's variation whose option the pa_ meta names), per batch_id where a line has one.
        /// A branch id of 0 (a supplier or customer) moves nothing on that side.
        /// </summary>
        static void MoveStock(Site site, JObject order)
        {
            if (TaskRoutes.MoveAssemblyStock(order, (line, branch, batch, quantity) =>
                {
                    var assembled = FindStocked(site, line.Value<int?>("product_id") ?? 0, line["meta"] as JArray);
                    if (assembled != null)
                        AddStock(assembled, branch, batch, quantity);
                }))
                return;
            var status = order.Value<string>("status");
            var fields = order["custom_fields"] as JObject ?? new JObject();
            int.TryParse(fields.Value<string>("To Branch"), out var toBranch);
            int.TryParse(fields.Value<string>("From Branch"), out var fromBranch);
            foreach (var line in order["line_items"] as JArray ?? new JArray())
            {
                var stocked = FindStocked(site, line.Value<int?>("product_id") ?? 0, line["meta"] as JArray);
                if (stocked == null)
                    continue;
                var batch = (line["meta"] as JArray)?.FirstOrDefault(m => m.Value<string>("key") == "batch_id")?.Value<string>("value");
                var quantity = line.Value<decimal?>("quantity") ?? 0;
                if (Increasing.Contains(status) && toBranch > 0)
                    AddStock(stocked, toBranch, batch, quantity);
                if (Decreasing.Contains(status) && fromBranch > 0)
                    AddStock(stocked, fromBranch, batch, -quantity);
            }
        }

        static JObject FindStocked(Site site, int productId, JArray meta)
        {
            foreach (var product in site.Table("products"))
            {
                var variations = (product["variations"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                var variation = variations.FirstOrDefault(v => v.Value<int>("id") == productId);
                if (variation != null)
                    return variation;
                if (product.Value<int>("id") != productId)
                    continue;
                var option = meta?.FirstOrDefault(m => (m.Value<string>("key") ?? "").StartsWith("pa_"))?.Value<string>("value");
                return variations.FirstOrDefault(v => (v["attributes"] as JArray ?? new JArray()).Any(a => a.Value<string>("option") == option))
                    ?? variations.FirstOrDefault() ?? product;
            }
            return null;
        }

        static void AddStock(JObject stocked, int branchId, string batch, decimal quantity)
        {
            if (!(stocked["inventory"] is JArray inventory))
                stocked["inventory"] = inventory = new JArray();
            var row = inventory.OfType<JObject>().FirstOrDefault(i => i.Value<int>("branch_id") == branchId
                && (string.IsNullOrEmpty(batch) || i.Value<string>("batch_id") == batch));
            if (row == null)
                inventory.Add(row = new JObject { ["branch_id"] = branchId, ["batch_id"] = batch, ["stock_quantity"] = 0m, ["physical_stock_quantity"] = 0m });
            row["stock_quantity"] = (row.Value<decimal?>("stock_quantity") ?? 0) + quantity;
            row["physical_stock_quantity"] = (row.Value<decimal?>("physical_stock_quantity") ?? 0) + quantity;
            row["updated_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            stocked["stock_quantity"] = inventory.Sum(i => i.Value<decimal?>("stock_quantity") ?? 0);
        }

        /// <summary>
        /// The bo product list: filters id, sku (repeated keys), barcode (the product's "barcode" custom field or a
        /// variation's comma-separated "variation_barcode"), search (name, sku or barcode contains), category_id;
        /// page/limit pages it; to_compress=true answers gzip bytes of the JSON, as the app unzips them.
        /// </summary>
        static IResult GetProducts(HttpContext context)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;

            var query = context.Request.Query;
            var ids = query["id"].SelectMany(v => v.Split(',')).Select(v => int.TryParse(v, out var i) ? i : 0).ToList();
            var skus = query["sku"].SelectMany(v => v.Split(',')).ToList();
            string barcode = query["barcode"], search = query["search"], category = query["category_id"];
            lock (site.Sync)
            {
                IEnumerable<JObject> products = site.Table("products");
                if (ids.Count > 0)
                    products = products.Where(p => ids.Contains(p.Value<int>("id")) || Variations(p).Any(v => ids.Contains(v.Value<int>("id"))));
                if (skus.Count > 0)
                    products = products.Where(p => skus.Contains(p.Value<string>("sku")) || Variations(p).Any(v => skus.Contains(v.Value<string>("sku"))));
                if (!string.IsNullOrEmpty(barcode))
                    products = products.Where(p => Barcodes(p).Contains(barcode, StringComparer.OrdinalIgnoreCase));
                if (!string.IsNullOrEmpty(search))
                    products = products.Where(p => new[] { p.Value<string>("name"), p.Value<string>("sku") }.Concat(Variations(p).Select(v => v.Value<string>("sku"))).Concat(Barcodes(p))
                        .Any(text => text?.Contains(search, StringComparison.OrdinalIgnoreCase) == true));
                if (!string.IsNullOrEmpty(category))
                    products = products.Where(p => (p["categories"] as JArray ?? new JArray()).Any(c => c.Value<string>("id") == category));
                int.TryParse(query["limit"], out var limit);
                int.TryParse(query["page"], out var page);
                if (limit > 0)
                    products = products.Skip(Math.Max(page - 1, 0) * limit).Take(limit);
                var container = new JObject { ["products"] = new JArray(products) };
                return query["to_compress"] == "true" ? Zipped(container) : Reply.Json(container);
            }
        }

        /// <summary>
        /// A bare list the catalog reads before it shows products: trade agreements (JSON), and the cached API's
        /// price book and product/category visibilities (gzip bytes of the JSON, as the app unzips them).
        /// </summary>
        static IResult List(HttpContext context, string collection, bool zipped)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            JArray list;
            lock (site.Sync)
                list = new JArray(site.Table(collection ?? ""));
            return zipped ? Zipped(list) : Reply.Json(list);
        }

        static IResult Zipped(JToken body)
        {
            using var zipped = new MemoryStream();
            using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest))
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Results.Bytes(zipped.ToArray(), "application/octet-stream");
        }

        /// <summary>The catalog's categories (V3), all of them.</summary>
        static IResult GetCategories(HttpContext context)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            lock (site.Sync)
                return Reply.Json(new JObject { ["product_categories"] = new JArray(site.Table("categories")) });
        }

        static IEnumerable<JObject> Variations(JObject product) => (product["variations"] as JArray ?? new JArray()).OfType<JObject>();

        static IEnumerable<string> Barcodes(JObject product)
            => new[] { product["custom_fields"]?.Value<string>("barcode") }
                .Concat(Variations(product).Select(v => v["custom_fields"]?.Value<string>("variation_barcode")))
                .Where(b => !string.IsNullOrEmpty(b))
                .SelectMany(b => b.Split(','))
                .Select(b => b.Trim());
    }
}
