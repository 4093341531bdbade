// Stand-in for the sign-in/supplier backend (Azure Mobile Apps custom APIs and tables, https://mobile-backend.example):
// emailed codes are printed on the server's output, users/suppliers/links come from the data files, push
// registrations are recorded, configuration (minimum supported versions) is answered from the data files.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    public sealed class BackendRoutes : IRoutes
    {
        private static readonly string[] PushApis =
        {
            "RegisterForPushes", "UnregisterForPushes", "CreateOrUpdateInstallation", "RefreshPushTags",
            "RegisterForPushesWithFirebaseCloudMessaging", "UnregisterForPushesWithFirebaseCloudMessaging"
        };

        private static Site Backend => Store.Backend;

        public void Map(WebApplication app)
        {
            var api = app.MapGroup("/api").RequireHost(Store.BackendHost);

            api.MapPost("/SendVerificationCode", (HttpContext context) =>
            {
                var address = Query(context, "emailOrPhone");
                if (string.IsNullOrWhiteSpace(address))
                    return Failed("No address given.");
                var code = RandomNumberGenerator.GetInt32(0, 10000).ToString("D4");
                lock (Backend.Sync)
                {
                    var codes = Backend.Table("codes");
                    codes.RemoveAll(c => Same((string)c["id"], address));
                    codes.Add(new JObject { ["id"] = address, ["code"] = code, ["appName"] = Query(context, "appName") });
                }
                Console.WriteLine($"[email] {address} code: {code}");
                return Results.Ok();
            });

            api.MapPost("/VerifyUser", (HttpContext context) =>
            {
                var address = Query(context, "emailOrPhone");
                var code = Query(context, "verificationCode");
                lock (Backend.Sync)
                {
                    var sent = Backend.Table("codes").FirstOrDefault(c => Same((string)c["id"], address));
                    return sent != null && (string)sent["code"] == code ? Results.Ok() : Failed("The verification code is not correct.");
                }
            });

            api.MapPost("/GetTokenForUser", (HttpContext context) =>
            {
                var address = Query(context, "emailOrPhone");
                if (string.IsNullOrWhiteSpace(address))
                    return Failed("No address given.");
                var token = Token(address);
                lock (Backend.Sync)
                {
                    if (Backend.Find("tokens", token) == null)
                        Backend.Table("tokens").Add(new JObject { ["id"] = token, ["emailOrPhone"] = address });
                }
                return Reply.Json(new JValue(token));
            });

            // The supplier the signed-in user (by token) represents: the first linked supplier where the user
            // holds a representative role; null for anyone else.
            api.MapPost("/GetRepresentativeSupplier", (HttpContext context) =>
            {
                var user = SignedInUser(context);
                var link = user == null ? null : Links(user).FirstOrDefault(l => IsRepresentative((JObject)l["WcUser"]));
                return Reply.Json(link?["Supplier"] ?? JValue.CreateNull());
            });

            api.MapGet("/GetLinkedDetailedWcUsers", (HttpContext context) =>
            {
                var user = FindUser(Query(context, "email"), Query(context, "phone"));
                return Reply.Json(new JArray(user == null ? Enumerable.Empty<JObject>() : Links(user)));
            });

            api.MapGet("/GetUsers", (HttpContext context) =>
            {
                var email = Query(context, "email");
                var phone = Query(context, "phone");
                lock (Backend.Sync)
                    return Reply.Json(new JArray(Backend.Table("users")
                        .Where(u => (email == null || Same((string)u["Email"], email)) && (phone == null || (string)u["Phone"] == phone))
                        .Select(u => u.DeepClone())));
            });

            // Read by IRestApiAzure (Refit) with ?key=<name>; the value is answered as a JSON string.
            api.MapPost("/GetConfiguration", (HttpContext context) =>
            {
                var record = Backend.Find("configuration", Query(context, "key"));
                return record == null ? Failed("No such configuration.", 404) : Reply.Json(new JValue((string)record["value"]));
            });

            api.MapPost("/GetSupplier", (HttpContext context) =>
            {
                var subdomain = Query(context, "subdomain");
                lock (Backend.Sync)
                    return Reply.Json(Backend.Table("suppliers").FirstOrDefault(s => Same((string)s["Subdomain"], subdomain))?.DeepClone() ?? JValue.CreateNull());
            });

            foreach (var name in PushApis)
            {
                api.MapPost("/" + name, (HttpContext context) =>
                {
                    var record = new JObject { ["api"] = name, ["user"] = (string)SignedInUser(context)?["Email"], ["time"] = DateTime.UtcNow };
                    foreach (var pair in context.Request.Query)
                        record[pair.Key] = pair.Value.ToString();
                    lock (Backend.Sync)
                    {
                        record["id"] = Backend.NextId("pushes");
                        Backend.Table("pushes").Add(record);
                    }
                    return Results.Ok();
                });
            }

            // Online tables the app reads for the signed-in user (the token sent as X-ZUMO-AUTH).
            app.MapGet("/tables/{name}", (HttpContext context, string name) =>
            {
                if (SignedInAddress(context) == null)
                    return Failed("Not signed in.", 401);
                var user = SignedInUser(context);
                var links = user == null ? new List<JObject>() : Links(user).ToList();
                return name switch
                {
                    "User" => Reply.Json(user == null ? new JArray() : new JArray(user.DeepClone())),
                    "Supplier" => Reply.Json(new JArray(links.Select(l => l["Supplier"]))),
                    "WcUser" => Reply.Json(new JArray(links.Select(l => l["WcUser"]))),
                    _ => Failed("No such table.", 404),
                };
            }).RequireHost(Store.BackendHost);
        }

        private static string Query(HttpContext context, string name)
        {
            var value = context.Request.Query[name];
            return value.Count == 0 ? null : value.ToString();
        }

        private static IResult Failed(string message, int status = 400) => Reply.Json(new JObject { ["error"] = message }, status);

        private static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        private static bool IsRepresentative(JObject wcUser) =>
            (string)wcUser?["Role"] == "sales_rep_role" || (string)wcUser?["Role"] == "super_sales_rep_role";

        private static JObject FindUser(string email, string phone)
        {
            lock (Backend.Sync)
                return Backend.Table("users").FirstOrDefault(u =>
                    (!string.IsNullOrEmpty(email) && (Same((string)u["Email"], email) || Same((string)u["Email2"], email)))
                    || (!string.IsNullOrEmpty(phone) && (string)u["Phone"] == phone));
        }

        /// <summary>
        /// The address a token was made for: one recorded by this server, or one made as Token makes them (so a
        /// token stays good when the server starts again, as the real backend's do).
        /// </summary>
        private static string SignedInAddress(HttpContext context)
        {
            string token = context.Request.Headers["X-ZUMO-AUTH"];
            if (string.IsNullOrEmpty(token))
                return null;
            var recorded = (string)Backend.Find("tokens", token)?["emailOrPhone"];
            if (recorded != null)
                return recorded;
            var dot = token.IndexOf('.');
            try
            {
                var address = dot < 0 ? null : Encoding.UTF8.GetString(Convert.FromBase64String(token.Substring(0, dot)));
                return address != null && Token(address) == token ? address : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static JObject SignedInUser(HttpContext context)
        {
            var address = SignedInAddress(context);
            return address == null ? null : FindUser(address, address);
        }

        /// <summary>The address and a keyed hash of it.</summary>
        private static string Token(string address) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(address)) + "." +
            Convert.ToHexString(HMACSHA256.HashData(TokenKey, Encoding.UTF8.GetBytes(address.Trim().ToLowerInvariant())));

        private static readonly byte[] TokenKey = Encoding.UTF8.GetBytes("alvevo backend stand-in");

        /// <summary>The user's accounts on supplier sites, as DetailedWcUser: { Supplier, WcUser, User }.</summary>
        private static IEnumerable<JObject> Links(JObject user)
        {
            lock (Backend.Sync)
            {
                var suppliers = Backend.Table("suppliers");
                return Backend.Table("wcUsers")
                    .Where(w => Same((string)w["Email"], (string)user["Email"]))
                    .Select(w => new JObject
                    {
                        ["Supplier"] = suppliers.FirstOrDefault(s => Same((string)s["Subdomain"], (string)w["SupplierSubdomain"]))?.DeepClone(),
                        ["WcUser"] = w.DeepClone(),
                        ["User"] = user.DeepClone(),
                    })
                    .Where(l => l["Supplier"] is JObject)
                    .ToList();
            }
        }
    }
}
