/*
 * Builds, in code, the row shown for each driver in a selectable driver list on the trip
 * create/update page. Each row is a two-column grid holding a radio-style label that spans all
 * three rows, name and id labels, and a separator underneath. Tapping a row runs the page view
 * model's SelectDriverCommand, passing the row's own item. Styles are looked up by key through
 * FindStyle, which searches parentValues in order, then the current application, and throws if no
 * source has the key. parentValues must be assigned before LoadDataTemplate runs, because every
 * style lookup enumerates it.
 */
namespace Alvevo.Arclight.Base.UI.Pages {
    using global::System.Collections.Generic;
    using global::Xamarin.Forms;
    using global::Alvevo.Arclight.Base.Core.ViewModels;

    public partial class CreateOrUpdateTripPage : BaseContentPage<global::Alvevo.Arclight.Base.Core.ViewModels.CreateOrUpdateTripViewModel> {

        private sealed partial class DriverItemSelectedTemplateLoader {
            /// <summary>
            /// Ordered resource sources for FindStyle; earlier entries win, and a null array makes
            /// the first style lookup throw NullReferenceException.
            /// </summary>
            internal object[] parentValues;


            /// <summary>
            /// Returns a fresh Grid on every call, so each list item gets its own views; the Name
            /// and IdString bindings resolve against whatever binding context the list gives that
            /// row.
            /// </summary>
            internal object LoadDataTemplate() {
                global::Xamarin.Forms.TapGestureRecognizer tapgesturerecognizer_driverSelectTapGestureRecognizer = new global::Xamarin.Forms.TapGestureRecognizer();
                global::Xamarin.Forms.Grid item_driverSelectLayout = new global::Xamarin.Forms.Grid();
                global::Xamarin.Forms.Label item_labelRadio = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Label item_labelDriverName = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Label item_labelDriverId = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.BoxView item_boxViewSeparator = new global::Xamarin.Forms.BoxView();

                {
                    {
                        // Column 0 sizes to the radio label and column 1 takes the remaining
                        // width; the three Auto rows hold the name, the id and the separator.
                        item_driverSelectLayout.SetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty, new global::Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *"));
                        item_driverSelectLayout.SetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty, new global::Xamarin.Forms.RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, Auto"));
                        {
                            // The row's own binding context is the driver item, so the command is
                            // found on the nearest ancestor whose BindingContext is a
                            // CreateOrUpdateTripViewModel.
                            tapgesturerecognizer_driverSelectTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectDriverCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(global::Alvevo.Arclight.Base.Core.ViewModels.CreateOrUpdateTripViewModel))));
                            // "." binds the parameter to the whole item, so the command receives
                            // the tapped driver itself.
                            tapgesturerecognizer_driverSelectTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                            item_driverSelectLayout.GestureRecognizers.Add(tapgesturerecognizer_driverSelectTapGestureRecognizer);
                        }
                        {
                            item_labelRadio.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                            // Spanning all three rows centres the label against the whole row; the
                            // bottom margin of 9 shrinks that area from below, moving the centre
                            // up by 4.5.
                            item_labelRadio.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 3);
                            item_labelRadio.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                            item_labelRadio.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                            item_labelRadio.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 0d, 0d, 9d));
                            item_labelRadio.Style = FindStyle("RadioButtonSelected");
                            item_driverSelectLayout.Children.Add(item_labelRadio);
                        }
                        {
                            item_labelDriverName.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "textDriverName");
                            item_labelDriverName.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                            item_labelDriverName.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
                            item_labelDriverName.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
                            item_labelDriverName.Style = FindStyle("LabelMain");
                            item_labelDriverName.SetBinding(Label.TextProperty, new Binding("Name"));
                            item_driverSelectLayout.Children.Add(item_labelDriverName);
                        }
                        {
                            item_labelDriverId.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                            item_labelDriverId.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
                            item_labelDriverId.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
                            item_labelDriverId.Style = FindStyle("LabelSecondary");
                            item_labelDriverId.SetBinding(Label.TextProperty, new Binding("IdString"));
                            item_driverSelectLayout.Children.Add(item_labelDriverId);
                        }
                        {
                            // Spanning both columns lets the separator run under the radio label
                            // as well; the top margin of 4 spaces it from the id label.
                            item_boxViewSeparator.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
                            item_boxViewSeparator.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
                            item_boxViewSeparator.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0d, 4d, 0d, 0d));
                            item_boxViewSeparator.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.End);
                            item_boxViewSeparator.Style = FindStyle("Separator");
                            item_driverSelectLayout.Children.Add(item_boxViewSeparator);
                        }
                    }
                }

                return item_driverSelectLayout;
            }

            private global::Xamarin.Forms.Style FindStyle(string key) {
                // Entries are checked in array order and the first one holding the key is used, so
                // a style defined earlier in parentValues hides one with the same key later on or
                // at application level.
                foreach (object parentValue in parentValues) {
                    // Sources whose Resources is null are skipped; a value stored under the key
                    // that is not a Style makes the cast throw InvalidCastException.
                    if (parentValue is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object elementResource))
                        return (global::Xamarin.Forms.Style)elementResource;
                    if (parentValue is Application application && application.Resources != null && application.Resources.TryGetValue(key, out object applicationResource))
                        return (global::Xamarin.Forms.Style)applicationResource;
                }
                // Application.Current is checked even when it is not listed in parentValues.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object currentResource))
                    return (global::Xamarin.Forms.Style)currentResource;
                // A key found nowhere fails while the row is being built, not when it is
                // displayed.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }
    }
}
