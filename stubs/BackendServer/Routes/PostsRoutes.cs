// Stand-in for a supplier site's WordPress posts API (https://{Hostname}/wp-json/wp/v2/posts): the About, terms,
// privacy and other pages the app shows, from the site's "posts" collection, filtered as WordPress's
// filter[category_name] and filter[tag] do (a post's "category_name" and "tags"), paged with per_page/page.
using Newtonsoft.Json.Linq;

namespace BackendServer.Routes
{
    public sealed class PostsRoutes : IRoutes
    {
        public void Map(WebApplication app)
        {
            app.MapGet("/wp-json/wp/v2/posts", (HttpContext context) =>
            {
                var site = Site.For(context);
                var denied = Auth.Check(context, site);
                if (denied != null)
                    return denied;
                string category = context.Request.Query["filter[category_name]"];
                string tag = context.Request.Query["filter[tag]"];
                List<JObject> posts;
                lock (site.Sync)
                    posts = site.Table("posts")
                        .Where(p => string.IsNullOrEmpty(category) || string.Equals((string)p["category_name"], category, StringComparison.OrdinalIgnoreCase))
                        .Where(p => string.IsNullOrEmpty(tag) || (p["tags"] as JArray)?.Any(t => (string)t == tag) == true)
                        .Select(p => (JObject)p.DeepClone())
                        .ToList();
                return Reply.Page(context, posts);
            });
        }
    }
}
