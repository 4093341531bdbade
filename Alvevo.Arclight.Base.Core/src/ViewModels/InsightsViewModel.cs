/*
 * Shows a list of report posts for the current supplier and user, and opens the one the user taps.
 * Initialize starts a background fetch that refreshes the post cache, reads the reports back from
 * the repository, and adds one menu item per report to ReportItems. Tapping runs the item's stored
 * action. On iOS, the URL of the first iframe in the report content opens in the external browser;
 * on other platforms, the app navigates to ReportViewModel with the report's title and rendered
 * content.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class InsightsViewModel : BaseViewModel<DetailsParameter>
    {
        private readonly ILauncher _launcher;
        private readonly IPostRepository _postRepository;
        private readonly IDeviceInfo _deviceInfo;
        private ObservableCollection<SettingMenuItemViewModel> _reportItems = new ObservableCollection<SettingMenuItemViewModel>();

        public InsightsViewModel(ILauncher launcher, 
                                 IPostRepository postRepository, 
                                 IDeviceInfo deviceInfo)
        {
            _launcher = launcher;
            _postRepository = postRepository;
            _deviceInfo = deviceInfo;
        }

        public override string Title => Resources.AppResource.Insights;

        public ObservableCollection<SettingMenuItemViewModel> ReportItems
        {
            get => _reportItems;
            set
            {
                if (Equals(ReportItems, value))
                {
                    return;
                }

                _reportItems = value;
                RaisePropertyChanged(() => ReportItems);
            }
        }

        public ICommand SelectReportItemCommand => new Command<Syncfusion.ListView.XForms.ItemTappedEventArgs>(
            (item) =>
            {
                SelectReportItem(item);
            });

        /// <summary>
        /// Returns at once, and reports appear in ReportItems as the background work adds them; the
        /// collection is added to without being cleared.
        /// </summary>
        public override Task Initialize()
        {
            GetPosts();

            return Task.CompletedTask;
        }

        private void GetPosts()
        {
            RunInBackground(async () =>
            {
                // The cache is refreshed first so that GetPosts reads from it straight after; both
                // calls use the same supplier, report mode and user id.
                await _postRepository.FetchAndCachePostsAsync(Session.Supplier, DetailsMode.Report, Session.CurrentUser.Id);

                var reports = _postRepository.GetPosts(Session.Supplier, DetailsMode.Report, Session.CurrentUser.Id);

                foreach (var report in reports)
                {
                    // Each item captures its own report, so its action opens the post it was built
                    // from.
                    var reportItemViewModel = new SettingMenuItemViewModel(report.Title.Rendered, "\uF15C", async () =>
                    {
                        await GoToReportAsync(report);
                    }, true, MenuCategory.Tools);

                    ReportItems.Add(reportItemViewModel);
                }
            });
        }

        private void SelectReportItem(Syncfusion.ListView.XForms.ItemTappedEventArgs item)
        {
            RunInBackground(async () =>
            {
                // The tapped row's data is expected to be a SettingMenuItemViewModel built in
                // GetPosts.
                var reportItem = item.ItemData as SettingMenuItemViewModel;

                await reportItem.ExecuteAsync();
            });
        }

        /// <summary>
        /// Returns the src of the first iframe, or "" when no iframe prefix or closing quote is
        /// found. Example: for &lt;iframe src="abc"&gt; the 13-character prefix is at index 0, so
        /// the start is 13 and the closing quote is at 16, giving the 3 characters "abc".
        /// </summary>
        private string GetUrlFromReportContent(WpPost report)
        {
            var content = report.Content.Rendered;
            var prefix = "<iframe src=\"";
            var prefixIndex = content.IndexOf(prefix);

            if (prefixIndex < 0)
            {
                return string.Empty;
            }

            var startIndex = prefixIndex + prefix.Length;
            var endIndex = content.IndexOf("\"", startIndex);

            if (endIndex < 0)
            {
                return string.Empty;
            }

            return content.Substring(startIndex, endIndex - startIndex);
        }

        private async Task LaunchExternalBrowserAsync(WpPost report)
        {
            // Nothing opens when the content has no iframe URL.
            var url = GetUrlFromReportContent(report);

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            await _launcher.OpenAsync(url);
        }

        private async Task GoToReportAsync(WpPost report)
        {
            // The iOS branch hands the launch to RunInForeground and returns without awaiting it;
            // other platforms navigate in-app with the whole rendered content instead of the
            // extracted URL.
            if (_deviceInfo.Platform == DevicePlatform.iOS)
            {
                RunInForeground(async () =>
                {
                    await LaunchExternalBrowserAsync(report);
                });

                return;
            } else {
                await Navigation.Navigate<ReportViewModel, ReportsParameter>(GetReportsParameter(report));
            }
        }

        /// <summary>
        /// Title and content are passed on as the rendered strings, unchanged.
        /// </summary>
        private ReportsParameter GetReportsParameter(WpPost report)
        {
            return new ReportsParameter
            {
                Title = report.Title.Rendered,
                Content = report.Content.Rendered
            };
        }
    }
}
