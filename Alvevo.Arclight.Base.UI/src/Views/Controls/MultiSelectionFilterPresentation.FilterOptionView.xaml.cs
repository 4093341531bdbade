/*
 * Builds the view for one filter option: a vertical stack whose visibility, checkbox, avatar and
 * two labels bind to properties of the option item set as its binding context. A tap passes that
 * item to the SelectItemCommand found on the control's own binding context. Styles come from the
 * control's resources first, then from the application's.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.XForms.AvatarView;
using Syncfusion.XForms.Buttons;

using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class MultiSelectionFilterPresentation : StackLayout
    {
        /// <summary>
        /// Sets no binding context, so every binding here resolves against whichever option item
        /// the returned view is later given.
        /// </summary>
        private object CreateFilterOptionView()
        {
            var optionLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Center
            };
            optionLayout.SetBinding(VisualElement.IsVisibleProperty, nameof(FilterOptionItemViewModel.IsVisible));

            var tapGesture = new TapGestureRecognizer();
            // The "." path makes the command parameter the option item itself.
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            // The source is ThisControl, so the command is looked up on the control's view model
            // rather than on the option item.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectItemCommand", source: ThisControl));
            optionLayout.GestureRecognizers.Add(tapGesture);

            var checkBox = new SfCheckBox();
            checkBox.SetBinding(ToggleButton.IsCheckedProperty, nameof(FilterOptionItemViewModel.IsSelected));
            // A Name of "Red" gives the AutomationId "multiSelectCheckboxRed".
            checkBox.SetBinding(Element.AutomationIdProperty, new Binding(nameof(FilterOptionItemViewModel.Name), stringFormat: "multiSelectCheckbox{0}"));
            optionLayout.Children.Add(checkBox);

            var avatarView = new SfAvatarView();
            avatarView.SetBinding(SfAvatarView.AvatarNameProperty, nameof(FilterOptionItemViewModel.Name));
            avatarView.Style = FindStyle("AvatarText");
            optionLayout.Children.Add(avatarView);

            var textLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d,
                VerticalOptions = LayoutOptions.Center
            };

            var codeLabel = new Label
            {
                FontSize = 10d,
                Style = FindStyle("LabelSecondary")
            };
            codeLabel.SetBinding(Label.TextProperty, nameof(FilterOptionItemViewModel.Code));
            textLayout.Children.Add(codeLabel);

            var nameLabel = new Label
            {
                FontSize = 14d,
                Style = FindStyle("LabelMain")
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(FilterOptionItemViewModel.Name));
            textLayout.Children.Add(nameLabel);

            optionLayout.Children.Add(textLayout);
            return optionLayout;
        }

        /// <summary>
        /// Local resources win over application-wide ones. The key must exist in one of the two,
        /// and its value must be a Style, or the cast fails.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
            {
                return (Style)localValue;
            }

            return (Style)Application.Current.Resources[key];
        }
    }
}
