/*
 * Builds the list of selectable terms-and-conditions items from the cloud ordering PDF template
 * and returns the user's picks to the caller. Initialize fills the item view models once and
 * carries the selection flags over from the template passed in as the parameter. The save command
 * then gathers the selected contents of each section into a new template and closes the page with
 * that template as the result.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class TermsConditionsViewModel : BaseViewModel<TermsConditionsParameter, WpCloudPdfTemplate>
    {
        public override string Title => AppResource.TermsConditions;
        WpCloudPdfTemplate InitialPdfTemplate => InitialParameter.PdfTemplate;

        #region Backing Fields

        private ObservableCollection<TermsConditionsItemViewModel> termsConditionsItemViewModels = new ObservableCollection<TermsConditionsItemViewModel>();
        private int customerUserId;

        #endregion

        #region Properties
        
        public int CustomerUserId
        {
            get => customerUserId;
            set
            {
                if (customerUserId == value)
                    return;
                customerUserId = value;
                RaisePropertyChanged(nameof(CustomerUserId));
            }
        }
        
        public ObservableCollection<TermsConditionsItemViewModel> TermsConditionsItemViewModels
        {
            get => termsConditionsItemViewModels;
            set
            {
                if (Equals(TermsConditionsItemViewModels, value))
                    return;
                termsConditionsItemViewModels = value;
                // Notification is raised for the save command too, and since each read of that
                // property builds a new Command, a binding that re-reads it gets a fresh instance.
                RaisePropertyChanged(nameof(SaveSelectedItemsCommand));
                RaisePropertyChanged(nameof(TermsConditionsItemViewModels));
            }
        }
        #endregion

        #region Commands
        public ICommand SaveSelectedItemsCommand => new Command(() => { SaveSelectedItems(); });

        #endregion
        #region Public 

        public override Task Initialize()
        {
            UpdateItems();
            return Task.CompletedTask;
        }

        #endregion

        #region Private 
        private void UpdateItems()
        {
           // These section and content objects come from the shared settings template and are
           // changed in place below, so the flags copied onto them stay on those objects after
           // this page closes.
           var PdfTemplateSections = Settings.CloudSettings.Ordering.PdfTemplate.Sections;
            var items = new ObservableCollection<TermsConditionsItemViewModel>();
            foreach (var section in PdfTemplateSections)
            {
                var sectionContents = new List<WpCloudPdfTemplateSectionContent>();
                foreach (var content in section.Contents)
                {
                    // Matching is by Content text across all sections of the parameter template,
                    // so the first equal text wins even if it sits in another section; with a null
                    // parameter template, null sections or no match, term is null.
                    var term = InitialPdfTemplate?.Sections?.SelectMany(s => s.Contents).FirstOrDefault(c => c.Content == content.Content);
                    // Only contents found in the parameter template are kept; a section with no
                    // matches still becomes an item, with an empty content list.
                    if (term != null)
                    {
                        content.IsSelected = term.IsSelected;
                        content.IsPreSelected = term.IsPreSelected;
                        sectionContents.Add(content);
                    }
                }
                var itemViewModel = new TermsConditionsItemViewModel(section, sectionContents);
                items.Add(itemViewModel);
            }
            TermsConditionsItemViewModels = items.ToObservableCollection();
        }

        private void SaveSelectedItems()
        {
            var result = new WpCloudPdfTemplate();
            var selectedSections = new List<WpCloudPdfTemplateSection>();
            // Loop each section in ItemViewModels
            foreach (var itemViewModel in TermsConditionsItemViewModels)
            {
                // Sections with nothing selected or overridden are left out, so the result holds
                // zero sections if the user picked nothing.
                if (itemViewModel.SelectedAndOverrideContentsCount == 0)
                    continue;
                selectedSections.Add(itemViewModel.ToWpCloudPdfTemplateSectionWithSelectedItems());
            }
            result.Sections = selectedSections;
            Navigation.Close(this, result);
        }

        #endregion

    }
}
