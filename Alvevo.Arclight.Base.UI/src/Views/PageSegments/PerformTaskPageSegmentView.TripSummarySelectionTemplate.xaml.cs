/*
 * Defines a row template for a list of trip summary selection items: each row is a horizontal
 * layout holding a checkbox bound two-way to the item's IsChecked and a label bound to its
 * TripSummarySelectionLabel. Colors and styles come from FindResource, which checks the view's own
 * resource dictionary first and then the application's, so a view-level entry overrides an
 * app-wide one.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class PerformTaskPageSegmentView : BaseSimpleContentView
    {
        private DataTemplate CreateTripSummarySelectionTemplate()
        {
            // The factory runs once for each generated row, so every item gets its own checkbox
            // and label.
            return new DataTemplate(() =>
            {
                StackLayout layout = new StackLayout
                {
                    Padding = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                SfCheckBox checkBox = new SfCheckBox
                {
                    CheckedColor = (Color)FindResource("ArcLightBlue"),
                    IsEnabled = true,
                    IsVisible = true,
                    TickColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                // TwoWay lets a tap write the new state back into the item's IsChecked.
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, nameof(TripSummarySelectionItemViewModel.IsChecked), BindingMode.TwoWay);
                layout.Children.Add(checkBox);

                Label label = new Label
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    AutomationId = "_textPDF",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("LabelMain")
                };
                label.SetBinding(Label.TextProperty, nameof(TripSummarySelectionItemViewModel.TripSummarySelectionLabel));
                layout.Children.Add(label);

                return layout;
            });
        }

        /// <summary>
        /// Returns null when neither dictionary holds the key or the application has no current
        /// instance.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
