/*
 * Builds the discount approval page in code, binding its title, item list and confirm button to
 * the view model.
 */
using System.Timers;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Helpers;
using Alvevo.SharedLibrary;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiscountApprovalPage : BaseContentPage<DiscountApprovalViewModel>
    {
        public DiscountApprovalPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Title and button rows size to content; the list fills the rest, with its refresh spinner
        /// bound two-way to IsBusy.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(TitleProperty, new Binding(nameof(DiscountApprovalViewModel.Title), BindingMode.OneWay));

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(16, 12)
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(DiscountApprovalViewModel.Title), BindingMode.OneWay));

            var itemsView = new CollectionView();
            itemsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding(nameof(DiscountApprovalViewModel.Items), BindingMode.TwoWay));

            var refreshView = new RefreshView
            {
                Content = itemsView
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding(nameof(DiscountApprovalViewModel.IsBusy), BindingMode.TwoWay));

            var confirmButton = new Button
            {
                Text = "Confirm",
                Margin = new Thickness(16, 8)
            };
            confirmButton.SetBinding(Button.CommandProperty, new Binding(nameof(DiscountApprovalViewModel.ConfirmCommand), BindingMode.OneWay));

            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            layout.Children.Add(titleLabel, 0, 0);
            layout.Children.Add(refreshView, 0, 1);
            layout.Children.Add(confirmButton, 0, 2);

            Content = layout;
        }
    }
}
