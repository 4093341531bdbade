/*
 * Connects the survey page's title, menu and submit controls to SurveyViewModel properties, with
 * two-way sync for menu and submit visibility.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SurveyPage : BaseContentPage<SurveyViewModel>
    {
        public SurveyPage()
        {
            // Runs before the bindings so the XAML-defined content exists first; nameof keeps the
            // binding paths in step with view-model renames at compile time.
            this.InitializeComponent();
            SetBinding(TitleProperty, new Binding(nameof(SurveyViewModel.Title)));
            // TwoWay lets the page write menu visibility back to IsMenuVisible.
            SetBinding(IsMenuVisibleProperty, new Binding(nameof(SurveyViewModel.IsMenuVisible), BindingMode.TwoWay));
            SetBinding(HamburgerCommandProperty, new Binding(nameof(SurveyViewModel.ShowMenuCommand)));
            // The same Title value feeds both the standard and custom title.
            SetBinding(CustomTitleProperty, new Binding(nameof(SurveyViewModel.Title)));
            // TwoWay writes the page's submit visibility back to CanSubmit.
            SetBinding(IsSubmitVisibleProperty, new Binding(nameof(SurveyViewModel.CanSubmit), BindingMode.TwoWay));
            SetBinding(SubmitCommandProperty, new Binding(nameof(SurveyViewModel.SubmitCommand)));
        }
    }
}
