/*
 * Shows the rendered content of one post picked by the page's mode, and by customer id for the
 * ageing-report modes. Initialize starts a background job and returns at once. The job first shows
 * whatever the repository already has cached, then fetches and caches fresh posts and reads the
 * cache again, so Details can change twice. The same mode also picks the page title. After
 * loading, the mode, content and customer id are sent to analytics.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class DetailsViewModel : BaseViewModel<DetailsParameter>
    {
        private readonly IPostRepository _postRepository;
        private string details;

        public DetailsViewModel(IPostRepository postRepository)
        {
            _postRepository = postRepository;
        }

        public override string Title => ModeToTitle(InitialParameter.Mode);

        public string Details
        {
            get => details;
            set
            {
                // An ordinal match skips the change notification, so a refetch that returns the
                // same text does not redraw the view.
                if (string.Equals(details, value, StringComparison.Ordinal))
                {
                    return;
                }
                details = value;
                RaisePropertyChanged(() => Details);
            }
        }

        public override Task Initialize()
        {
            GetPosts();
            return Task.CompletedTask;
        }

        private void GetPosts()
        {
            RunInBackground(async () =>
            {
                // Ageing-report posts are looked up with the customer id, while the other modes
                // look up by supplier and mode only.
                if (IsTagRequired(InitialParameter.Mode))
                {
                    // from cache
                    Details = _postRepository.GetPost(Session.Supplier, InitialParameter.Mode, InitialParameter.CustomerId)?.Content.Rendered;
                    // from cloud
                    await _postRepository.FetchAndCachePostsAsync(Session.Supplier, InitialParameter.Mode, InitialParameter.CustomerId);
                    // The cache is read again after the fetch, and if no post is found, Details
                    // becomes null and clears what the first read showed.
                    Details = _postRepository.GetPost(Session.Supplier, InitialParameter.Mode, InitialParameter.CustomerId)?.Content.Rendered;
                }
                else
                {
                    // from cache
                    Details = _postRepository.GetPost(Session.Supplier, InitialParameter.Mode)?.Content.Rendered;
                    // from cloud
                    await _postRepository.FetchAndCachePostsAsync(Session.Supplier, InitialParameter.Mode);
                    Details = _postRepository.GetPost(Session.Supplier, InitialParameter.Mode)?.Content.Rendered;
                }

                // This runs after both reads, so it reports the content as it stands after the
                // fetch.
                AnalyticsServiceUtil.TrackDetails(Analytics, InitialParameter?.Mode.ToString(), Details, InitialParameter?.CustomerId);
            }, false, false);
        }

        private string ModeToTitle(DetailsMode mode)
        {
            switch (mode)
            {
                case DetailsMode.AgeingReportExternal:
                    return AppResource.AgeingReport;
                case DetailsMode.AgeingReportInternal:
                    return AppResource.AgeingReportInternal;
                case DetailsMode.About:
                    return AppResource.About;
                case DetailsMode.TermsOfService:
                    return AppResource.TermsOfService;
                case DetailsMode.PrivacyPolicy:
                    return AppResource.PrivacyPolicy;
                default:
                    // Any mode not listed here, including values added to the enum later, gets the
                    // untitled-page text.
                    return AppResource.UntitledPage;
            }
        }

        /// <summary>
        /// True only for the two ageing-report modes, and GetPosts uses it to decide whether the
        /// customer id is part of the lookup.
        /// </summary>
        public bool IsTagRequired(DetailsMode mode)
        {
            switch (mode)
            {
                case DetailsMode.AgeingReportExternal:
                case DetailsMode.AgeingReportInternal:
                    return true;
                default:
                    return false;
            }
        }
    }
}
