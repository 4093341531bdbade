// Stand-in for the backends' databases: per host name a site holding JSON collections in memory, seeded from
// Data/*.json (file-name order) and changed by what the app sends. Also the helpers every route uses: the
// site a request is for, the key/secret check of a supplier site and JSON answers written with Newtonsoft.
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackendServer
{
    /// <summary>A group of routes, found by reflection and mapped at start.</summary>
    public interface IRoutes
    {
        void Map(WebApplication app);
    }

    public sealed class Site
    {
        private readonly Dictionary<string, List<JObject>> _tables = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);

        public Site(string host)
        {
            Host = host;
        }

        public string Host { get; }

        /// <summary>Lock held while reading or changing this site's collections.</summary>
        public object Sync { get; } = new object();

        /// <summary>The named collection (created empty when missing).</summary>
        public List<JObject> Table(string name)
        {
            lock (Sync)
            {
                if (!_tables.TryGetValue(name, out var table))
                    _tables[name] = table = new List<JObject>();
                return table;
            }
        }

        /// <summary>One more than the highest numeric id in the collection.</summary>
        public long NextId(string collection)
        {
            lock (Sync)
                return Table(collection).Select(r => r["id"]).Where(id => id != null && id.Type == JTokenType.Integer)
                    .Select(id => (long)id).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>The record of the collection whose id is the given one (compared as text).</summary>
        public JObject Find(string collection, object id)
        {
            var key = Convert.ToString(id, System.Globalization.CultureInfo.InvariantCulture);
            lock (Sync)
                return Table(collection).FirstOrDefault(r => (string)r["id"] == key);
        }

        /// <summary>The site the request's Host names (the backend or a supplier site), or null.</summary>
        public static Site For(HttpContext context) => Store.Get(context.Request.Host.Host);

        internal void Seed(string collection, JArray records)
        {
            lock (Sync)
            {
                var table = Table(collection);
                foreach (var record in records.OfType<JObject>())
                {
                    var id = record["id"];
                    var earlier = id == null ? null : table.FirstOrDefault(r => JToken.DeepEquals(r["id"], id) || (string)r["id"] == (string)id);
                    if (earlier == null)
                        table.Add((JObject)record.DeepClone());
                    else
                        earlier.Merge(record, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                }
            }
        }
    }

    public static class Store
    {
        public const string BackendHost = "mobile-backend.example";

        private static readonly Dictionary<string, Site> Sites = new Dictionary<string, Site>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The sign-in/supplier backend.</summary>
        public static Site Backend { get; } = new Site(BackendHost);

        /// <summary>The seeded supplier sites' host names.</summary>
        public static IReadOnlyList<string> SiteHosts
        {
            get { lock (Sites) return Sites.Keys.ToList(); }
        }

        public static Site Get(string host)
        {
            if (string.IsNullOrEmpty(host))
                return null;
            if (string.Equals(host, BackendHost, StringComparison.OrdinalIgnoreCase))
                return Backend;
            lock (Sites)
                return Sites.TryGetValue(host, out var site) ? site : null;
        }

        /// <summary>Loads every Data/*.json in file-name order: { "backend": {...}, "sites": { "host": {...} } }.</summary>
        public static void Load(string folder)
        {
            foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
            {
                var data = JObject.Parse(File.ReadAllText(file));
                if (data["backend"] is JObject backend)
                    SeedSite(Backend, backend);
                if (data["sites"] is JObject sites)
                {
                    foreach (var property in sites.Properties())
                    {
                        Site site;
                        lock (Sites)
                        {
                            if (!Sites.TryGetValue(property.Name, out site))
                                Sites[property.Name] = site = new Site(property.Name);
                        }
                        SeedSite(site, (JObject)property.Value);
                    }
                }
            }
        }

        private static void SeedSite(Site site, JObject collections)
        {
            foreach (var property in collections.Properties())
            {
                if (property.Value is JArray records)
                    site.Seed(property.Name, records);
            }
        }
    }

    /// <summary>The key/secret check of a supplier site (WooCommerce Basic authentication).</summary>
    public static class Auth
    {
        // The V2 (WordPress) endpoints send the fixed pair the app's Supplier names.
        private const string V2Key = "YOUR_WP_CONSUMER_V2_KEY";
        private const string V2Secret = "YOUR_WP_CONSUMER_V2_SECRET";

        /// <summary>
        /// Null when the request may go on: no Authorization sent (endpoints without Basic authentication) or the
        /// site's key and secret; otherwise the WooCommerce error the app's WpExceptionFactory reads (401).
        /// </summary>
        public static IResult Check(HttpContext context, Site site)
        {
            string header = context.Request.Headers.Authorization;
            if (string.IsNullOrEmpty(header))
                return null;
            // The site's own key pair ("consumerKeys": { "key", "secret" }) when it has one, else the one the
            // backend hands out for it (the supplier record's WcConsumerKey/WcConsumerSecret).
            JObject supplier;
            lock (site.Sync)
                supplier = site.Table("consumerKeys").FirstOrDefault() is JObject own
                    ? new JObject { ["WcConsumerKey"] = own["key"], ["WcConsumerSecret"] = own["secret"] }
                    : null;
            supplier ??= SupplierOf(site);
            var given = header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase) ? header.Substring(6).Trim() : header;
            string pair;
            try
            {
                pair = Encoding.Latin1.GetString(Convert.FromBase64String(given));
            }
            catch (FormatException)
            {
                pair = null;
            }
            if (supplier != null && (pair == (string)supplier["WcConsumerKey"] + ":" + (string)supplier["WcConsumerSecret"] || pair == V2Key + ":" + V2Secret))
                return null;
            return Reply.Json(new JObject
            {
                ["code"] = "woocommerce_rest_authentication_error",
                ["message"] = "Invalid signature - provided signature does not match.",
                ["data"] = new JObject { ["status"] = 401 }
            }, 401);
        }

        /// <summary>The backend's supplier record whose Hostname is the site's.</summary>
        public static JObject SupplierOf(Site site)
        {
            lock (Store.Backend.Sync)
                return Store.Backend.Table("suppliers").FirstOrDefault(s => string.Equals((string)s["Hostname"], site.Host, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>JSON answers and request bodies read with Newtonsoft (the app's serializer).</summary>
    public static class Reply
    {
        public static IResult Json(object value, int status = 200) =>
            Results.Content(value is JToken token ? token.ToString(Formatting.None) : JsonConvert.SerializeObject(value), "application/json", Encoding.UTF8, status);

        public static IResult Error(string code, string message, int status) =>
            Json(new JObject { ["code"] = code, ["message"] = message, ["data"] = new JObject { ["status"] = status } }, status);

        public static async Task<JToken> Body(HttpContext context)
        {
            using var reader = new StreamReader(context.Request.Body, Encoding.UTF8);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        /// <summary>
        /// A WooCommerce list page: filtered by "search" (in the given fields), "include" (ids), then cut by
        /// "page"/"per_page" (default 10), with the X-WP-Total and X-WP-TotalPages headers.
        /// </summary>
        public static IResult Page(HttpContext context, IEnumerable<JObject> records, params string[] searchFields)
        {
            var query = context.Request.Query;
            var list = records.ToList();
            string include = query["include"];
            if (!string.IsNullOrEmpty(include))
            {
                var ids = include.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToHashSet();
                list = list.Where(r => ids.Contains((string)r["id"])).ToList();
            }
            string search = query["search"];
            if (!string.IsNullOrWhiteSpace(search) && searchFields.Length > 0)
                list = list.Where(r => searchFields.Any(f => r.SelectToken(f)?.ToString().Contains(search, StringComparison.OrdinalIgnoreCase) == true)).ToList();
            var perPage = int.TryParse(query["per_page"], out var pp) && pp > 0 ? pp : 10;
            var page = int.TryParse(query["page"], out var pg) && pg > 0 ? pg : 1;
            context.Response.Headers["X-WP-Total"] = list.Count.ToString();
            context.Response.Headers["X-WP-TotalPages"] = ((list.Count + perPage - 1) / perPage).ToString();
            return Json(new JArray(list.Skip((page - 1) * perPage).Take(perPage)));
        }
    }
}
