/*
 * A testing page that runs a text search through the Lucene search service and shows each hit as
 * an HTML fragment. Initialize resolves the service from the MvvmCross container, so Search can
 * only run after it. Toggle chooses whether the search also passes LuceneCategorySearchText. Each
 * input setter also raises a change for SerchCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class LuceneTestingViewModel : Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel
    {
        private Alvevo.Arclight.Base.Core.Services.ILuceneSearchService _lucene;
        private bool _toggle;
        private List<Alvevo.Arclight.Base.Core.Models.Alvevo.LuceneSearchResult> _luceneResults = new List<Alvevo.Arclight.Base.Core.Models.Alvevo.LuceneSearchResult>();
        private ObservableCollection<string> _searchResults = new ObservableCollection<string>();
        private string _luceneText;
        private string _luceneCategorySearchText;

        public override Task Initialize()
        {
            // The service is resolved here rather than injected, so _lucene stays null until
            // Initialize runs.
            Alvevo.Arclight.Base.Core.Services.ILuceneSearchService luceneSearchService = MvvmCross.Mvx.IoCProvider.Resolve<ILuceneSearchService>();
            this._lucene = luceneSearchService;
            // Gives the category text a non-null starting value before any search runs.
            this.LuceneCategorySearchText = "0";
            return Task.CompletedTask;
        }

        public override string Title
        {
            get
            {
                return "Lucene";
            }
        }

        public ICommand SerchCommand { get
        {
            return new Command(new Action(this.Search));
        } }

        public List<Alvevo.Arclight.Base.Core.Models.Alvevo.LuceneSearchResult> LuceneResults
        {
            get
            {
                return this._luceneResults;
            }
            set
            {
                if (object.Equals(this.LuceneResults, value))
                    return;
                this._luceneResults = value;
                // Each setter also announces SerchCommand, so bindings reread it and get a fresh
                // Command.
                this.RaisePropertyChanged(nameof(SerchCommand));
                this.RaisePropertyChanged(nameof(LuceneResults));
            }
        }

        public ObservableCollection<string> SearchResults
        {
            get
            {
                return this._searchResults;
            }
            set
            {
                if (object.Equals(this.SearchResults, value))
                    return;
                this._searchResults = value;
                this.RaisePropertyChanged(nameof(SearchResults));
            }
        }

        public bool Toggle
        {
            get
            {
                return this._toggle;
            }
            set
            {
                if (this._toggle == value)
                    return;
                this._toggle = value;
                this.RaisePropertyChanged(nameof(SerchCommand));
                this.RaisePropertyChanged(nameof(Toggle));
            }
        }

        public string LuceneSearchText
        {
            get
            {
                return this._luceneText;
            }
            set
            {
                if (value == this._luceneText)
                    return;
                this._luceneText = value;
                this.RaisePropertyChanged(nameof(SerchCommand));
                this.RaisePropertyChanged(nameof(LuceneSearchText));
            }
        }

        public string LuceneCategorySearchText
        {
            get
            {
                return this._luceneCategorySearchText;
            }
            set
            {
                if (value == this._luceneCategorySearchText)
                    return;
                this._luceneCategorySearchText = value;
                this.RaisePropertyChanged(nameof(SerchCommand));
                this.RaisePropertyChanged(nameof(LuceneCategorySearchText));
            }
        }

        private void Search()
        {
            // Clears the list in place. This method builds its own resultList and does not fill
            // LuceneResults.
            this.LuceneResults.Clear();
            List<Alvevo.Arclight.Base.Core.Models.Alvevo.LuceneSearchResult> resultList;
            // With Toggle on, the search passes LuceneCategorySearchText as well as the search
            // text; with it off, only the search text is passed. Both calls pass no filter
            // options.
            if (this.Toggle)
                resultList = this._lucene.SearchWithHighlight(this.LuceneSearchText, this.LuceneCategorySearchText, (IList<Alvevo.Arclight.Base.Core.Enums.SearchFilterOption>) null).ToList<Alvevo.Arclight.Base.Core.Models.Alvevo.LuceneSearchResult>();
            else
                resultList = this._lucene.SearchWithHighlight(this.LuceneSearchText, (IList<Alvevo.Arclight.Base.Core.Enums.SearchFilterOption>) null).ToList<Alvevo.Arclight.Base.Core.Models.Alvevo.LuceneSearchResult>();
            // Categories show CAT-ID, CAT-NAME and ANCEST, while other hits show ID, NAME, DESC
            // and ANCEST. For example, a non-category hit with Id 5 starts with "<p>ID:
            // 5</p><p>NAME: ".
            IEnumerable<string> source = resultList.Select<Alvevo.Arclight.Base.Core.Models.Alvevo.LuceneSearchResult, string>(x => !x.IsCategory ? "<p>ID: " + x.Id + "</p><p>NAME: " + x.Name + "</p><p>DESC: " + x.Description + "</p><p>ANCEST: " + x.AncestorIds + "</p>" : "<p>CAT-ID: " + x.Id + " </p><p>CAT-NAME: " + x.Name + " </p><p>ANCEST: " + x.AncestorIds + " </p>");
            // A new collection is assigned rather than refilled, so the SearchResults setter
            // raises its change.
            this.SearchResults = new ObservableCollection<string>(source);
        }
    }
}
