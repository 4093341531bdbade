using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Syncfusion.SfCalendar.XForms;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulePage : BaseContentPage<ScheduleViewModel>
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public SchedulePage()
        {
            InitializeComponent();
            // InitializeComponent creates the named XAML elements such as listView and
            // customerDetails, so the bindings can only be applied after it.
            ApplyBindings();
        }

        private void ApplyBindings()
        {
            // Unless a source is given, the paths are resolved against each element's BindingContext when it changes, and
            // nameof keeps them in step with renamed view model properties.
            this.SetBinding(TitleProperty, nameof(ScheduleViewModel.Title));
            customerDetails.SetBinding(IsVisibleProperty, new Binding(nameof(BindingContext) + "." + nameof(ScheduleViewModel.IsPopupVisible), source: this));
            listView.SetBinding(SfListView.ItemsSourceProperty, nameof(ScheduleViewModel.GroupedItems));
            // This sets the panel's own BindingContext to the chosen customer, so its child
            // bindings resolve against that item.
            customerDetails.SetBinding(BindingContextProperty, nameof(ScheduleViewModel.SelectedCustomerToViewInfo));
        }
    }
}
