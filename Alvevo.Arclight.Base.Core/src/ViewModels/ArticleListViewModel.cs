/*
 * Loads a supplier's articles into Articles for display. Initialize sets the page to 1 and starts
 * the fetch in the background without awaiting it, so Initialize completes before any articles
 * arrive. Results are cleared and refilled into the same collection instance, which keeps existing
 * bindings attached. ReloadAsync simply reruns Initialize.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ArticleListViewModel : BaseViewModel
    {
        private ObservableCollection <WpArticle> _articles = new ObservableCollection<WpArticle>();
        private readonly IFetchService _fetchService;
        /// <summary>
        /// Only ever set to 1 in this class; the setter raises a change notification only when the
        /// value actually differs.
        /// </summary>
        private int _pageNumber;

        public ArticleListViewModel(IFetchService fetchService)
        {
            _fetchService = fetchService;
        }

        public override string Title => AppResource.Articles;

        public ObservableCollection <WpArticle> Articles
        {
            get => _articles;
            private set
            {
                if (Equals(Articles, value))
                {
                    return;
                }
                _articles = value;
                RaisePropertyChanged(() => Articles);
            } 
        }

        public int PageNumber
        {
            get => _pageNumber;
            private set
            {
                if (_pageNumber == value)
                {
                    return;
                }
                _pageNumber = value;
                RaisePropertyChanged(() => PageNumber);
            }
        }

        /// <summary>
        /// The try block here only covers starting the background work. Failures during the fetch
        /// are handled inside the background lambda through HandleExceptionAsync.
        /// </summary>
        public override Task Initialize()
        {
            try
            {
                PageNumber = 1;
                LoadArticleListInBackground();
            }
            catch (Exception ee)
            {
                HandleException(ee, false);
            }

            return Task.CompletedTask;
        }

        private void LoadArticleListInBackground()
        {
            RunInBackground(async () =>
            {
                try
                {
                    // Requests the current PageNumber for CurrentSupplier. Navigation is passed
                    // along for the helper's own use.
                    var articles = await UiUtils.GetArticleListFromApiAsync(_fetchService,
                        CurrentSupplier,
                        Navigation,
                        PageNumber,
                        10000);

                    // Clearing happens only after the fetch returns, so a failed fetch leaves the
                    // previously shown articles in place.
                    Articles.Clear();
                    Articles.AddRange(articles);
                }
                catch (Exception ee)
                {
                    await HandleExceptionAsync(ee, false);
                }
            }, false, false);
        }

        /// <summary>
        /// A reload resets the page to 1 and refetches, replacing the list contents rather than
        /// appending to them.
        /// </summary>
        public override Task ReloadAsync()
        {
            return Initialize();
        }
    }
}
