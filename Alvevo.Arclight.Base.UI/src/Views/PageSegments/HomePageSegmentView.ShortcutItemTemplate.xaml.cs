/*
 * Builds, in code, the data template for each shortcut item shown by this view: a two-column grid
 * with a check box bound to the item's IsChecked, next to a horizontal row holding the item's icon
 * and text. Check box state changes go to the view's SfCheckBox_StateChanged handler. FindStyle
 * resolves the labels' styles by key, first from the view's own resources, then from the
 * application's.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Buttons;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
        private DataTemplate CreateShortcutItemTemplate()
        {
            // The factory runs once for each item the template creates, so every item gets its own
            // controls and its own handler subscription.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // The auto column shrinks to the check box's width, leaving the star column all
                // the remaining width for the icon and text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var checkBox = new SfCheckBox
                {
                    IsThreeState = false
                };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, nameof(ShortcutItemViewModel.IsChecked));
                // Every check box created by the template is subscribed to the same view-level
                // handler.
                checkBox.StateChanged += SfCheckBox_StateChanged;
                grid.Children.Add(checkBox);

                var content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetColumn(content, 1);

                var iconLabel = new Label();
                Grid.SetColumn(iconLabel, 1);
                iconLabel.Style = FindStyle("IconFontArclight");
                iconLabel.SetBinding(Label.TextProperty, nameof(ShortcutItemViewModel.Icon));
                iconLabel.VerticalTextAlignment = TextAlignment.Center;
                content.Children.Add(iconLabel);

                var textLabel = new Label
                {
                    FontSize = 14
                };
                textLabel.Style = FindStyle("LabelSecondary");
                textLabel.SetBinding(Label.TextProperty, nameof(ShortcutItemViewModel.Text), BindingMode.TwoWay);
                textLabel.VerticalTextAlignment = TextAlignment.Center;
                content.Children.Add(textLabel);

                grid.Children.Add(content);
                return grid;
            });
        }

        /// <summary>
        /// Returns null when the key is in neither dictionary, or when the value found is not a
        /// Style, because of the as cast.
        /// </summary>
        private Style FindStyle(string key)
        {
            // The view's resources are checked first, so a style defined here overrides an
            // application style with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var localValue))
            {
                return localValue as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue as Style;
            }

            return null;
        }
    }
}
