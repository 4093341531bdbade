// Stand-in for a supplier's shop site (WordPress/WooCommerce with the Alvevo plugins), the part the first sync
// after entering a company reads: cloud settings, settings portal, site meta, branches, users and
// representatives, customers, suppliers, products and categories. Answers come from the site's in-memory
// state (Data/*.json); the key/secret the app sends are checked.
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    public sealed class SiteRoutes : IRoutes
    {
        public void Map(WebApplication app)
        {
            // One-record collections: the site's settings as the app reads them.
            MapSingle(app, "/wp-json/wc/v1/bo-cloud-settings", "cloudSettings");
            MapSingle(app, "/wp-json/wc/v1/bo-settings-portal", "settingsPortal");
            MapSingle(app, "/wc-api/v3", "siteMeta");

            // Branches (V2): the WordPress posts as the app's WpBranch reads them.
            app.MapGet("/wp-json/wp/v2/branches", (HttpContext context) => Answer(context, site => Reply.Json(All(site, "branches"))));

            // Users (V3): one by e-mail or id, by e-mail as a list, or by role.
            const string customersV3 = "/wc-api/v3/wp-json/dawnbreaker/v3/customers";
            app.MapGet(customersV3 + "/by-email", (HttpContext context) => Answer(context, site =>
            {
                var query = context.Request.Query;
                var users = Users(site).Where(u =>
                    (!query.ContainsKey("user_email") || Same((string)u["email"], query["user_email"]))
                    && (!query.ContainsKey("role") || HasRole(u, query["role"])));
                return query.ContainsKey("user_email")
                    ? Reply.Json(new JObject { ["customer"] = new JArray(users) })
                    : Reply.Json(new JObject { ["customers"] = new JArray(users) });
            }));
            app.MapGet(customersV3 + "/{key}", (HttpContext context, string key) => Answer(context, site =>
            {
                var user = Users(site).FirstOrDefault(u => Same((string)u["email"], key) || (string)u["id"] == key);
                return user == null
                    ? Reply.Error("woocommerce_api_invalid_customer", "Invalid customer.", 404)
                    : Reply.Json(new JObject { ["customer"] = user });
            }));

            // Users (V4, the cached API): by ids, roles, representative, search, updated since; paged by page/limit (-1: all).
            app.MapGet("/wp-json/wc/v1/bo/customers", (HttpContext context) => Answer(context, site =>
            {
                var query = context.Request.Query;
                IEnumerable<JObject> users = Users(site);
                if (query.ContainsKey("id"))
                    users = users.Where(u => query["id"].Contains((string)u["id"]));
                if (query.ContainsKey("role_id"))
                    users = users.Where(u => query["role_id"].Any(r => HasRole(u, r)));
                if (query.ContainsKey("rep_id"))
                    users = users.Where(u => (string)u["representative_id"] == query["rep_id"]
                        || (u["other_representative_ids"] as JArray)?.Any(id => (string)id == query["rep_id"]) == true);
                if (!string.IsNullOrWhiteSpace(query["search"]))
                    users = users.Where(u => new[] { "email", "first_name", "last_name" }.Any(f => ((string)u[f])?.Contains(query["search"], StringComparison.OrdinalIgnoreCase) == true));
                if (DateTime.TryParse(query["updated_at_min"], out var since))
                    users = users.Where(u => !DateTime.TryParse((string)u["last_update"], out var updated) || updated >= since);
                return Reply.Json(new JObject { ["customers"] = new JArray(Paged(context, users.ToList())) });
            }));
        }

        /// <summary>Cut by "page" (from 1) and "limit" (-1 or none: all).</summary>
        internal static IEnumerable<JObject> Paged(HttpContext context, IList<JObject> records)
        {
            var limit = int.TryParse(context.Request.Query["limit"], out var l) ? l : -1;
            if (limit <= 0)
                return records;
            var page = int.TryParse(context.Request.Query["page"], out var p) && p > 0 ? p : 1;
            return records.Skip((page - 1) * limit).Take(limit);
        }

        /// <summary>Copies of a collection's records.</summary>
        internal static JArray All(Site site, string collection)
        {
            lock (site.Sync)
                return new JArray(site.Table(collection).Select(r => r.DeepClone()));
        }

        private static List<JObject> Users(Site site) => All(site, "users").Cast<JObject>().ToList();

        private static bool HasRole(JObject user, string role) =>
            (user["roles"] as JArray)?.Any(r => string.Equals((string)r["id"], role, StringComparison.OrdinalIgnoreCase)) == true;

        internal static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        private static void MapSingle(WebApplication app, string path, string collection)
        {
            app.MapGet(path, (HttpContext context) => Answer(context, site =>
            {
                lock (site.Sync)
                {
                    var record = (JObject)site.Table(collection).FirstOrDefault()?.DeepClone() ?? new JObject();
                    record.Remove("id");
                    return Reply.Json(record);
                }
            }));
        }

        /// <summary>Runs the answer for the request's site after the key/secret check; 404 for a host that is no site.</summary>
        internal static IResult Answer(HttpContext context, Func<Site, IResult> answer) =>
            Deny(context, out var site) ?? answer(site);

        /// <summary>The refusal for a host that is no site (404) or a wrong key/secret; null when the request may go on.</summary>
        internal static IResult Deny(HttpContext context, out Site site)
        {
            site = Site.For(context);
            if (site == null || site == Store.Backend)
                return Reply.Error("rest_no_route", "No route was found matching the URL and request method.", 404);
            return Auth.Check(context, site);
        }
    }
}
