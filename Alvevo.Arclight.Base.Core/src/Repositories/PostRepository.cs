/*
 * Keeps a per-supplier local cache of WordPress posts in step with the remote site. Posts are
 * fetched by the category name their DetailsMode maps to. Annotate then stamps each post with that
 * mode, a numeric tag and UTC date kinds. The posts are written to the database collection named
 * by the supplier's subdomain, either replacing the matching cached set or upserting. The readers
 * filter on the Tag and Category that Annotate stamped, so a post is found only under the mode and
 * tag it was annotated with.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Core.Repositories {
    public class PostRepository : IPostRepository {

        private readonly IDatabaseService _database;
        private readonly IFetchService _fetch;

        public PostRepository(IDatabaseService database,
                              IFetchService fetch) {
            this._database = database;
            this._fetch = fetch;
        }

        public async Task FetchAndCachePostsAsync(Supplier supplier,
                                                  DetailsMode mode,
                                                  int? tag = null) {
            // The cloud fetch runs first. ReplaceBulk then gets the cached entries for the same
            // supplier, mode and tag together with the fresh ones.
            var cloudData = await GetPostsFromCloudAsync(supplier, mode, tag);
            var currentData = GetPosts(supplier, mode, tag);

            _database.ReplaceBulk(supplier.Subdomain, currentData, cloudData);
        }

        /// <summary>
        /// Takes the cached set from the caller instead of reading it, and returns the fetched
        /// posts.
        /// </summary>
        public async Task<IList<WpPost>> FetchAndCachePostsAsync(Supplier supplier,
                                                                 IList<WpPost> currentData,
                                                                 DetailsMode mode,
                                                                 int? tag = null) {
            var cloudData = await GetPostsFromCloudAsync(supplier, mode, tag);
            _database.ReplaceBulk(supplier.Subdomain, currentData, cloudData);
            return cloudData;
        }

        public async Task<IList<WpPost>> FetchAndCacheAllPostsAsync(Supplier supplier,
                                                                    DetailsMode mode) {
            var cloudData = await GetAllPostsFromCloudAsync(supplier, mode);
            // Upsert gets only the fetched posts, with no current set as ReplaceBulk does.
            _database.Upsert(supplier.Subdomain, cloudData);
            return cloudData;
        }


        private async Task<IList<WpPost>> GetAllPostsFromCloudAsync(Supplier supplier,
                                                                    DetailsMode mode) {
            var category = ModeToCategory(mode);
            // Only page 1 is requested, holding up to ConstantValues.GetAllPostPerPage posts.
            var DetailsCloud = await _fetch.GetPostsAsync(
                                                supplier,
                                                category,
                                                1,
                                                ConstantValues.GetAllPostPerPage);

            foreach (var details in DetailsCloud) {
                if (details != null) {
                    // Each '#' followed by digits in the title is a match. For 'Notice #12 #34',
                    // Annotate runs twice and the post ends with Tag 34. A bare '#' captures an
                    // empty group, and an over-long digit run overflows int; int.Parse throws in
                    // both cases and the catch skips that match. A title with no parsable match
                    // leaves the post unannotated.
                    var titleRegex = new Regex("#([0-9]*)");
                    var matches = titleRegex.Matches(details.Title.Rendered).Cast<Match>();
                    foreach (var match in matches) {
                        try {
                            var tag = int.Parse(match.Groups[1].ToString());
                            Annotate(details, mode, tag);
                        } catch {
                            //do nothing
                        }
                    }
                }
            }

            return DetailsCloud;
        }

        private async Task<IList<WpPost>> GetPostsFromCloudAsync(Supplier supplier,
                                                                 DetailsMode mode,
                                                                 int? tag) {
            var category = ModeToCategory(mode);
            // Each non-null post gets the requested mode and tag, not a tag read from its title.
            var detailsFromCloud = await _fetch.GetPostsAsync(supplier, category, tag?.ToString());
            foreach (var details in detailsFromCloud) {
                if (details != null) {
                    Annotate(details, mode, tag);
                }
            }

            return detailsFromCloud;
        }

        public WpPost GetPost(Supplier supplier, DetailsMode mode, int? tag = null) {
            // Tag is filtered in the database query and Category in memory. The result is null
            // when nothing matches.
            var query = LiteDbQueryBuilder.NewQuery()
                                          .Equals(nameof(WpPost.Tag), tag)
                                          .ToQuery();
            return _database.Get<WpPost>(supplier.Subdomain, query)
                            .FirstOrDefault(post => post.Category == mode);
        }

        public IList<WpPost> GetPosts(Supplier supplier, DetailsMode mode, int? tag = null) {
            var query = LiteDbQueryBuilder.NewQuery()
                                          .Equals(nameof(WpPost.Tag), tag)
                                          .ToQuery();
            return _database.Get<WpPost>(supplier.Subdomain, query)
                            .Where(post => post.Category == mode)
                            .ToList();
        }

        /// <summary>
        /// Any mode not listed yields null, which is passed on to the fetch call.
        /// </summary>
        private string ModeToCategory(DetailsMode mode) {
            switch (mode) {
                case DetailsMode.AgeingReportExternal:
                    return "Ageing";
                case DetailsMode.AgeingReportInternal:
                    return "Ageing (Internal)";
                case DetailsMode.About:
                    return "About";
                case DetailsMode.TermsOfService:
                    return "Terms of Service";
                case DetailsMode.PrivacyPolicy:
                    return "Privacy Policy";
                case DetailsMode.Info:
                    return "Info";
                case DetailsMode.Report:
                    return "Report";
                default:
                    return null;
            }
        }

        private void Annotate(WpPost post, DetailsMode mode, int? tag) {
            post.Category = mode;
            post.Tag = tag;
            // SpecifyKind relabels the kind without shifting the clock: 10:00 unspecified becomes
            // 10:00 UTC. ModifiedGmt is taken from ModifiedAt.
            post.CreatedAt = System.DateTime.SpecifyKind(post.CreatedAt, System.DateTimeKind.Utc);
            post.ModifiedGmt = System.DateTime.SpecifyKind(post.ModifiedAt, System.DateTimeKind.Utc);
        }
    }
}
