/*
 * Code-behind for the discount approval page: it supplies the filter controls for status and
 * created-date range, and when the selected tab's content changes it loads further items and hides
 * search suggestions.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.ControlTemplates;
using Alvevo.Arclight.Base.Core.FilterViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Pages/DiscountApprovalPage.xaml")]
    public partial class DiscountApprovalPage : BaseContentPage<DiscountApprovalViewModel>
    {
        public DiscountApprovalPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each item is keyed by nameof on a filter view model property, so renaming that property
        /// keeps the key matched.
        /// </summary>
        protected override ICollection<FilterControlItem> GetFilterControlItems()
        {
            return new[]
            {
                new FilterControlItem(nameof(DiscountApprovalFilterViewModel.Status), Translate(e => e.Status), "IconStatus.png", new StatusTemplateSelector()),
                new FilterControlItem(nameof(DiscountApprovalFilterViewModel.CreatedDate), Translate(e => e.Date), "IconDate.png", new DateRangeTemplateSelector())
            };
        }

        private void OnSelectedTabContentChanged(object sender, EventArgs e)
        {
            // The null-conditional calls skip both steps while ViewModel is still unset.
            ViewModel?.LoadNextItemsWhileFillingUpInformationCommand.Execute(null);
            ViewModel?.SearchSuggestion.UpdateSearchSuggestionsIsVisibility(false);
        }
    }
}
