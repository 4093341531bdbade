/*
 * Builds, in code, the view for one check-in row: a header with the check-in date and a translated
 * "CheckIn" caption, then the company name, the check-in time and a separator line. Each styled
 * element takes its style from the application's resource dictionary.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.SharedLibrary;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NativeInsightsPage : BaseContentPage<NativeInsightsViewModel>
    {
        private sealed partial class CheckInItemTemplate
        {
            /// <summary>
            /// Returns a new view tree on every call. The bindings set no source, so they resolve
            /// against whatever BindingContext the list gives each row; nameof only supplies the
            /// property name as a string.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var dateLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Shows only the date part: two-digit day, abbreviated month name and four-digit
                // year.
                dateLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScheduledCustomerItemViewModel.CheckedInLocalDateTime), stringFormat: "{0:dd MMM yyyy}"));

                var checkInLabel = new Label
                {
                    FontSize = 10,
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    Text = (string)new TranslateExtension { Text = "CheckIn" }.ProvideValue(null),
                    VerticalTextAlignment = TextAlignment.Center
                };

                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        dateLabel,
                        checkInLabel
                    }
                };

                var companyLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelSecondary"]
                };
                companyLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScheduledCustomerItemViewModel.CompanyName)));

                var timeLabel = new Label
                {
                    Style = (Style)Application.Current.Resources["LabelSecondary"]
                };
                // Binds the same property as dateLabel, showing only the time on a 12-hour clock
                // with an AM/PM designator and no leading zero on the hour.
                timeLabel.SetBinding(Label.TextProperty, new Binding(nameof(ScheduledCustomerItemViewModel.CheckedInLocalDateTime), stringFormat: "{0:h:mm tt}"));

                // Spacing 0 keeps the lines tight; the separator's vertical margin of 8 is the
                // only gap before the next row.
                return new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        header,
                        companyLabel,
                        timeLabel,
                        new BoxView
                        {
                            Style = (Style)Application.Current.Resources["Separator"],
                            Margin = new Thickness(0, 8)
                        }
                    }
                };
            }
        }
    }
}
