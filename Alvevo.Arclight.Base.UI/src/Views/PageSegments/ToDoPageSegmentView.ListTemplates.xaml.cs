/*
 * Builds, in code, the data templates for the to-do segment's lists: a spinning load-more
 * indicator and a trip-summary row of a check box beside a label. Each template is a factory
 * lambda, so every list row gets its own new controls. Colors and styles come from
 * FindStaticResource, which looks first in this view's resources and then in the application's.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class ToDoPageSegmentView : BaseSimpleContentView
    {
        private DataTemplate CreateLoadMoreIndicatorTemplate()
        {
            return new DataTemplate(() =>
            {
                var indicator = new LoadMoreIndicator
                {
                    IsRunning = true
                };
                // The binding has no explicit source, so it reads the flag from whatever binding
                // context the indicator inherits. The indicator then shows only while that flag is
                // true.
                indicator.SetBinding(IsVisibleProperty, nameof(ToDoViewModel.IsIndicatorBottomIsVisible));
                // The direct cast expects the resource to be a Color; any other type makes the
                // cast throw when a row is built.
                indicator.Color = (Color)FindStaticResource("ArcLightBlue");
                indicator.VerticalOptions = LayoutOptions.Center;
                return indicator;
            });
        }

        private DataTemplate CreateTripSummarySelectionTemplate()
        {
            return new DataTemplate(() =>
            {
                var container = new StackLayout
                {
                    Padding = new Thickness(0, 10),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                var checkBox = new SfCheckBox
                {
                    CheckedColor = (Color)FindStaticResource("ArcLightBlue")
                };
                // Two-way mode writes a tick made by the user back into IsChecked on the row's
                // item view model, not just the other way.
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, nameof(TripSummarySelectionItemViewModel.IsChecked), BindingMode.TwoWay);
                checkBox.IsEnabled = true;
                checkBox.IsVisible = true;
                checkBox.TickColor = Color.White;
                checkBox.VerticalOptions = LayoutOptions.Center;
                container.Children.Add(checkBox);

                var label = new Label
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    AutomationId = "_textPDF",
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindStaticResource("LabelMain")
                };
                // The label text comes from the same item view model that the check box is bound
                // to.
                label.SetBinding(Label.TextProperty, nameof(TripSummarySelectionItemViewModel.TripSummarySelectionLabel));
                container.Children.Add(label);

                return container;
            });
        }

        /// <summary>
        /// Returns the resource stored under key, searching this view's Resources before the
        /// application-wide dictionary.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // Resources may be null or may lack the key; either case falls through to the
            // application lookup.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // The application dictionary is read through its indexer, so a key missing from both
            // dictionaries is not caught here.
            return Application.Current.Resources[key];
        }
    }
}
