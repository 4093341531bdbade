// Stand-in for the supplier site's user endpoints the Inventory app's profile and sub-user jobs reach: the
// dawnbreaker V3 customer update (POST { "customer": {...} }, merged into the site's user record and answered
// with it) and the sub-retailer V1 API (/accounts/{account}/users: list { "data": [...] }, add, edit), kept in
// the site's "subusers" collection with the account id each belongs to.
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    public sealed class UserRoutes : IRoutes
    {
        public void Map(WebApplication app)
        {
            // The app reaches the V3 customers client from the V3 base (/wc-api/v3) with the dawnbreaker route after it.
            app.MapPost("/wc-api/v3/wp-json/dawnbreaker/v3/customers/{userId:int}", async (HttpContext context, int userId) =>
                UpdateUser(context, userId, await Reply.Body(context) as JObject));
            app.MapGet("/accounts/{accountId:int}/users", (HttpContext context, int accountId) => ListSubUsers(context, accountId));
            app.MapPost("/accounts/{accountId:int}/users", async (HttpContext context, int accountId) =>
                AddSubUser(context, accountId, await Reply.Body(context) as JObject));
            app.MapPut("/accounts/{accountId:int}/users/{subUserId:int}", async (HttpContext context, int accountId, int subUserId) =>
                EditSubUser(context, accountId, subUserId, await Reply.Body(context) as JObject));
        }

        private static IResult UpdateUser(HttpContext context, int userId, JObject body)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            if (!(body?["customer"] is JObject customer))
                return Reply.Error("woocommerce_api_missing_customer_data", "No customer data specified to edit customer", 400);
            lock (site.Sync)
            {
                var user = site.Find("users", userId);
                if (user == null)
                    return Reply.Error("woocommerce_api_invalid_customer", "Invalid customer", 404);
                customer.Remove("id");
                user.Merge(customer, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
                return Reply.Json(new JObject { ["customer"] = user.DeepClone() });
            }
        }

        private static IResult ListSubUsers(HttpContext context, int accountId)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            var limit = int.TryParse(context.Request.Query["limit"], out var l) && l > 0 ? l : 10;
            var page = int.TryParse(context.Request.Query["page"], out var p) && p > 0 ? p : 1;
            lock (site.Sync)
                return Reply.Json(new JObject
                {
                    ["data"] = new JArray(site.Table("subusers").Where(s => (int?)s["account_id"] == accountId)
                        .Skip((page - 1) * limit).Take(limit).Select(s => s.DeepClone()))
                });
        }

        /// <summary>A new sub-user needs a first name and an email no other user of the site has; otherwise it is answered with its errors.</summary>
        private static IResult AddSubUser(HttpContext context, int accountId, JObject subUser)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            if (subUser == null)
                return Reply.Error("rest_missing_callback_param", "Missing parameter(s): body", 400);
            lock (site.Sync)
            {
                var errors = Errors(site, subUser, 0);
                if (errors.Count > 0)
                    return Reply.Json(new JObject { ["errors"] = errors }, 422);
                subUser["id"] = site.NextId("subusers");
                subUser["account_id"] = accountId;
                subUser.Remove("errors");
                site.Table("subusers").Add(subUser);
                return Reply.Json(subUser.DeepClone());
            }
        }

        private static IResult EditSubUser(HttpContext context, int accountId, int subUserId, JObject edited)
        {
            if (SiteRoutes.Deny(context, out var site) is IResult denied)
                return denied;
            lock (site.Sync)
            {
                var subUser = site.Table("subusers").FirstOrDefault(s => (int?)s["id"] == subUserId && (int?)s["account_id"] == accountId);
                if (subUser == null)
                    return Reply.Error("rest_user_invalid_id", "Invalid user ID.", 404);
                var errors = Errors(site, edited ?? new JObject(), subUserId);
                if (errors.Count > 0)
                    return Reply.Json(new JObject { ["errors"] = errors }, 422);
                edited.Remove("id");
                edited.Remove("errors");
                subUser.Merge(edited, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Ignore });
                return Reply.Json(subUser.DeepClone());
            }
        }

        /// <summary>WpError entries ({ code, message }) for a missing first name or an email already in use.</summary>
        private static JArray Errors(Site site, JObject subUser, int subUserId)
        {
            var errors = new JArray();
            if (string.IsNullOrWhiteSpace((string)subUser["first_name"]))
                errors.Add(new JObject { ["code"] = "first_name_required", ["message"] = "The first name is required." });
            var email = ((string)subUser["email"])?.Trim();
            if (!string.IsNullOrEmpty(email) && site.Table("subusers").Concat(site.Table("users"))
                    .Any(u => (int?)u["id"] != subUserId && string.Equals(((string)u["email"])?.Trim(), email, StringComparison.OrdinalIgnoreCase)))
                errors.Add(new JObject { ["code"] = "existing_user_email", ["message"] = "Sorry, that email address is already used!" });
            return errors;
        }
    }
}
