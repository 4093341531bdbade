/*
 * Builds in code the visual tree for one trip row: a rounded border around a two-column grid, with
 * the person's name and id on the left and the trip status and date on the right. The labels bind
 * to the item in the row's BindingContext, while the tap gesture reaches up to the enclosing
 * TripListingViewModel for its command. Styles are looked up once from application resources while
 * the tree is built, and colors and font size use dynamic resources that follow later resource
 * changes.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TripListingPage : BaseContentPage<TripListingViewModel>
    {
        private sealed partial class TripItemTemplate
        {
            /// <summary>
            /// Each call creates a new, unshared element tree, so every row built from it gets its
            /// own controls and bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                SfBorder normalBorder = new SfBorder();
                // The resource indexer throws if the key is missing, and the cast fails if the
                // entry is not a Style, so these keys must exist before any row is built.
                normalBorder.Style = (Style)Xamarin.Forms.Application.Current.Resources["SFBorderImage"];
                normalBorder.CornerRadius = 8;
                normalBorder.SetDynamicResource(SfBorder.BorderColorProperty, "GreyBaseBackground");
                normalBorder.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The 4-unit top and bottom margin puts 8 units between neighbouring rows.
                normalBorder.Margin = new Thickness(0, 4);

                TapGestureRecognizer selectTripGesture = new TapGestureRecognizer();
                // The command is not on the row item, so the binding walks up the ancestors to the
                // first one whose BindingContext is a TripListingViewModel and takes
                // SelectTripCommand from there.
                selectTripGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("SelectTripCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TripListingViewModel))));
                // The path "." binds to the whole BindingContext, so the command receives the
                // tapped trip item itself.
                selectTripGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                normalBorder.GestureRecognizers.Add(selectTripGesture);

                Grid detailArea = new Grid();
                detailArea.AutomationId = "tripDetailsArea";
                detailArea.SetDynamicResource(VisualElement.BackgroundColorProperty, "GreyBaseBackground");
                detailArea.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                };
                // The star column takes whatever width the auto column, sized to the status and
                // date, leaves over.
                detailArea.ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Auto)}
                };
                // Gives 12 units of padding left and right and 8 units top and bottom.
                detailArea.Padding = new Thickness(12, 8);
                detailArea.RowSpacing = 0;

                // No row or column is set on this layout, so it lands in the grid defaults, row 0
                // and column 0.
                StackLayout statusArea = new StackLayout();
                statusArea.Orientation = StackOrientation.Horizontal;
                Label scheduleIcon = new Label
                {
                    AutomationId = "iconSchedule",
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["IconFontArclight"],
                    Text = "\ue884",
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // The icon's visibility goes through the converter registered as
                // InverseBoolConverter, so it depends on IsUploaded through that converter rather
                // than on the raw value.
                scheduleIcon.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsUploaded", converter: (IValueConverter)Xamarin.Forms.Application.Current.Resources["InverseBoolConverter"]));
                scheduleIcon.SetDynamicResource(Label.FontSizeProperty, "FontSizeMedium");
                scheduleIcon.SetDynamicResource(Label.TextColorProperty, "WarningColor");
                statusArea.Children.Add(scheduleIcon);
                Label driverName = new Label
                {
                    AutomationId = "textDriverName",
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelSecondaryBold"],
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                driverName.SetBinding(Label.TextProperty, new Binding("PersonName"));
                statusArea.Children.Add(driverName);
                detailArea.Children.Add(statusArea);

                Label driverId = new Label();
                driverId.AutomationId = "textDriverId";
                driverId.Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelSecondary"];
                driverId.SetBinding(Label.TextProperty, new Binding("PersonIdString"));
                // The id sits below the name in the left column.
                Grid.SetRow(driverId, 1);
                Grid.SetColumn(driverId, 0);
                detailArea.Children.Add(driverId);
                
                StackLayout infotArea = new StackLayout();
                infotArea.HorizontalOptions = LayoutOptions.End;
                infotArea.Orientation = StackOrientation.Horizontal;
                // The status indicator and status text share the top-right cell, aligned to the
                // end of the auto column.
                Grid.SetRow(infotArea, 0);
                Grid.SetColumn(infotArea, 1);

                Frame statusIndicator = new Frame();
                // Zero padding keeps the frame's default padding from enlarging it past the 6 by 6
                // size requested below.
                statusIndicator.Padding =  new Thickness(0);
                statusIndicator.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");
                // A corner radius of 3, half of the 6-unit width and height, makes the indicator a
                // circle.
                statusIndicator.CornerRadius = 3;
                statusIndicator.HasShadow = false;
                statusIndicator.HeightRequest = 6;
                statusIndicator.HorizontalOptions = LayoutOptions.Center;
                statusIndicator.WidthRequest = 6;
                statusIndicator.VerticalOptions = LayoutOptions.Center;
                infotArea.Children.Add(statusIndicator);

                Label statusName = new Label();
                statusName.AutomationId = "textTripStatus";
                statusName.Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelMain"];
                statusName.VerticalOptions = LayoutOptions.Center;
                statusName.HorizontalOptions = LayoutOptions.End;
                statusName.SetBinding(Label.TextProperty, new Binding("StatusString"));
                infotArea.Children.Add(statusName);
                detailArea.Children.Add(infotArea);
                
                Label tripDate = new Label();
                tripDate.AutomationId = "textTripDate";
                Grid.SetRow(tripDate, 1);
                Grid.SetColumn(tripDate, 1);
                tripDate.HorizontalOptions = LayoutOptions.End;
                tripDate.Style = (Style)Xamarin.Forms.Application.Current.Resources["LabelSecondary"];
                // The raw Date value is turned into display text by the converter registered as
                // DateConverter.
                tripDate.SetBinding(Label.TextProperty,
                    new Binding("Date", converter: (IValueConverter)Xamarin.Forms.Application.Current.Resources["DateConverter"]));
                detailArea.Children.Add(tripDate);

                // The grid becomes the border's only content, so the tap gesture on the border
                // covers the whole row.
                normalBorder.Content = detailArea;
                return normalBorder;
            }
        }
    }
}
