/*
 * Builds, in code, the visual for one driver in a selectable list. The visual is a three-row grid:
 * a radio-style label spans all rows in the first column, the name and IdString labels sit in the
 * second column, and a separator fills the last row. Tapping the row runs SelectDriverCommand from
 * the enclosing CreateOrUpdateTripViewModel and passes the driver item. Styles come from
 * FindStyle, so parentValues must be set before LoadDataTemplate runs.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Icons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CreateOrUpdateTripPage : BaseContentPage<CreateOrUpdateTripViewModel>
    {
        private sealed partial class DriverItemTemplateLoader
        {
            /// <summary>
            /// Elements searched for style keys in array order, so an earlier element's resource
            /// wins over a later one's; it is read on every FindStyle call.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call creates a new grid and new child views, so every list item gets its own
            /// tree.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // The relative source finds the nearest ancestor whose BindingContext is a
                // CreateOrUpdateTripViewModel, so the command comes from the page view model and
                // not from the item.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectDriverCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(CreateOrUpdateTripViewModel))));
                // Binding "." passes the item's own binding context, the driver, as the command
                // parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(tapGesture);

                Label label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, 9),
                    Style = FindStyle("RadioButton")
                };
                Grid.SetColumn(label, 0);
                // Spanning all three rows keeps the radio label beside both text rows and the
                // separator.
                Grid.SetRowSpan(label, 3);

                grid.Children.Add(label);

                Label label1 = new Label
                {
                    AutomationId = "textDriverName",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = FindStyle("LabelMain")
                };
                Grid.SetColumn(label1, 1);
                Grid.SetRow(label1, 0);
                label1.SetBinding(Label.TextProperty, new Binding("Name"));

                grid.Children.Add(label1);

                Label label2 = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = FindStyle("LabelSecondary")
                };
                Grid.SetColumn(label2, 1);
                Grid.SetRow(label2, 1);
                label2.SetBinding(Label.TextProperty, new Binding("IdString"));

                grid.Children.Add(label2);

                BoxView boxView = new BoxView
                {
                    Margin = new Thickness(0, 4, 0, 0),
                    VerticalOptions = LayoutOptions.End,
                    Style = FindStyle("Separator")
                };
                Grid.SetRow(boxView, 2);
                // Spanning both columns stretches the separator under the radio label as well as
                // the text.
                Grid.SetColumnSpan(boxView, 2);

                grid.Children.Add(boxView);

                return grid;
            }

            private Style FindStyle(string key)
            {
                foreach (object parent in parentValues)
                {
                    // Elements without a Resources dictionary are skipped, and the value is cast
                    // straight to Style.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
                        return (Style)value;
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return (Style)appValue;

                // Reached only when neither parentValues nor the application resources hold the
                // key.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
