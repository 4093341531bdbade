/*
 * Builds in code the row template for one filter option. Each row shows a checkbox, an avatar and
 * a tappable pair of labels, all bound to a FilterOptionItemViewModel. Tapping the text runs a
 * command found on the surrounding OrdersViewModel rather than on the item.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.ValueConverters;

using MvvmCross.Forms.Views;

using Syncfusion.XForms.AvatarView;
using Syncfusion.XForms.Buttons;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class OrdersPageSegmentView : BaseSimpleContentView
    {
        #region Constructors

        public OrdersPageSegmentView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Templates

        /// <summary>
        /// Each template instance calls the factory lambda for every item it realizes, so each row
        /// gets its own controls. Binding paths resolve against that item, and nameof keeps them
        /// tied to its property names.
        /// </summary>
        private static DataTemplate CreateFilterOptionItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var root = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                // A hidden row stays in the collection but is collapsed from the layout.
                root.SetBinding(VisualElement.IsVisibleProperty, nameof(FilterOptionItemViewModel.IsVisible));

                var checkBoxContainer = new StackLayout();
                var checkBox = new SfCheckBox();
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, nameof(FilterOptionItemViewModel.IsSelected));
                checkBoxContainer.Children.Add(checkBox);
                root.Children.Add(checkBoxContainer);

                var avatar = new SfAvatarView();
                avatar.SetBinding(SfAvatarView.AvatarNameProperty, nameof(FilterOptionItemViewModel.Name));
                // A dynamic resource is looked up by key and reapplied if the resource changes
                // later.
                avatar.SetDynamicResource(VisualElement.StyleProperty, "AvatarText");
                root.Children.Add(avatar);

                var textContainer = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.Center
                };

                var tapGesture = new TapGestureRecognizer();
                // The row's own context is the item, so this binding climbs to the nearest
                // ancestor whose BindingContext is an OrdersViewModel. No CommandParameter is set,
                // so the command receives null. Only the text area carries the gesture; the
                // checkbox and avatar do not.
                tapGesture.SetBinding(
                    TapGestureRecognizer.CommandProperty,
                    new Binding(
                        "ViewingListMultipleSectionFilterOptions.UpdateUiCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrdersViewModel))));
                textContainer.GestureRecognizers.Add(tapGesture);

                // A locally set FontSize takes precedence over any FontSize setter in the applied
                // style.
                var codeLabel = new Label { FontSize = 10d };
                codeLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSecondary");
                codeLabel.SetBinding(Label.TextProperty, nameof(FilterOptionItemViewModel.Code));
                textContainer.Children.Add(codeLabel);

                var nameLabel = new Label { FontSize = 14d };
                nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelMain");
                nameLabel.SetBinding(Label.TextProperty, nameof(FilterOptionItemViewModel.Name));
                textContainer.Children.Add(nameLabel);

                root.Children.Add(textContainer);

                return root;
            });
        }

        #endregion
    }
}
