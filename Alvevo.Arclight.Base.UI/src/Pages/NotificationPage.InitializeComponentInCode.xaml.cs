/*
 * Builds the notification page in code. InitializeComponent sets the page bindings, fills the top
 * bar, and lays out two white day sections inside a scroll view. Each section's pieces come from
 * CreateSectionHeader, CreateSeparator and CreateNotificationRow. Every style, colour and font is
 * fetched by key through GetStaticResource, which checks the page dictionary before the
 * application one. Each helper call returns a new view, so no control is shared between sections
 * or rows.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NotificationPage : BaseContentPage<NotificationViewModel>
    {
        private NotificationPage This;

        /// <summary>
        /// Builds the page in code: the top bar is a grid holding the title label, and the body is
        /// a scrolling list of day sections on a grey background. The entries are fixed sample
        /// data, not bound to the view model.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;
            SetBinding(TitleProperty, new Binding(nameof(NotificationViewModel.Title)));
            SetBinding(IsPopupVisibleProperty, new Binding(nameof(NotificationViewModel.IsPopupVisible)));
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var topBar = new Grid();
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            topBar.RowSpacing = 0;
            var headerLabel = new Label
            {
                Style = (Style)GetStaticResource("HeaderTitleLeft")
            };
            headerLabel.SetBinding(Label.TextProperty, new Binding(nameof(NotificationViewModel.Title)));
            topBar.Children.Add(headerLabel);
            SetValue(TopBarContentProperty, topBar);

            var root = new Grid
            {
                BackgroundColor = (Color)GetStaticResource("GreyBaseBackground"),
                RowSpacing = 0
            };
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var list = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 20
            };
            CompressedLayout.SetIsHeadless(list, true);

            var todaySection = new StackLayout
            {
                Padding = new Thickness(16, 16, 16, 0),
                BackgroundColor = Color.White
            };
            todaySection.Children.Add(CreateSectionHeader("Today"));
            todaySection.Children.Add(CreateSeparator());
            todaySection.Children.Add(CreateNotificationRow("\uE812", "Congratulation!", "You've completed your stamp milestone", "Today", "08:08 PM"));
            todaySection.Children.Add(CreateSeparator());
            todaySection.Children.Add(CreateNotificationRow("\uE887", "Order Status Updated", "Your order 12345678 is processing", "Today", "08:08 PM"));
            todaySection.Children.Add(CreateSeparator());
            list.Children.Add(todaySection);

            var earlierSection = new StackLayout
            {
                Padding = new Thickness(16, 16, 16, 0),
                BackgroundColor = Color.White
            };
            earlierSection.Children.Add(CreateSectionHeader("16/08/22"));
            earlierSection.Children.Add(CreateSeparator());
            earlierSection.Children.Add(CreateNotificationRow("\uE8DF", "Did You Know?", "You can get free reward by signing up xxx program.", "16/08/22", "08:08 PM"));
            earlierSection.Children.Add(CreateSeparator());
            earlierSection.Children.Add(CreateNotificationRow("\uE8D1", "Success!", "your membership has successfully updated to premium.", "16/08/22", "08:08 PM"));
            earlierSection.Children.Add(CreateSeparator());
            list.Children.Add(earlierSection);

            root.Children.Add(new ScrollView { Content = list });
            Content = root;
        }

        /// <summary>
        /// Returns object, so each caller casts to the type it expects (Style, Color or string). A
        /// key that holds a different type throws InvalidCastException at that cast.
        /// </summary>
        private object GetStaticResource(string key)
        {
            // TryGetValue does not throw for a key the page lacks, so the lookup can fall through
            // to the application dictionary.
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // Resources not defined on this page fall back to the application dictionary; the
            // indexer throws KeyNotFoundException if neither has the key, so every style and font
            // key used here must exist in one of them.
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Gives the day heading of a section, for example "Today" or "16/08/22", in the
        /// LabelSecondary style.
        /// </summary>
        private View CreateSectionHeader(string text)
        {
            return new Label
            {
                Style = (Style)GetStaticResource("LabelSecondary"),
                Text = text
            };
        }

        /// <summary>
        /// The 0,4 margin adds 4 units above and below the line. Each section places a separator
        /// after its header and after every row, so a section with two rows holds three separators.
        /// </summary>
        private View CreateSeparator()
        {
            return new BoxView
            {
                Margin = new Thickness(0, 4),
                Style = (Style)GetStaticResource("Separator")
            };
        }

        /// <summary>
        /// The icon argument is a glyph rendered in the FontArclight font. The title and time use
        /// the bold style, while the message and date use the regular one.
        /// </summary>
        private View CreateNotificationRow(string icon, string title, string message, string date, string time)
        {
            var row = new Grid { Padding = new Thickness(0, 8) };
            // Three columns: a 50-unit icon column that fits the 45-unit circle, the message
            // taking the remaining width, and an 80-unit column for the date and time.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            // CornerRadius 100 is well over half of the 45-unit size, so the frame draws as a
            // circle.
            var iconFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 100,
                BackgroundColor = Color.LightGray,
                WidthRequest = 45,
                HeightRequest = 45,
                Content = new Label
                {
                    Text = icon,
                    FontFamily = (string)GetStaticResource("FontArclight"),
                    FontSize = 22,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            row.Children.Add(iconFrame);

            // The 7 left and 2 right margins keep the text clear of the icon circle and the date
            // column.
            var body = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(7, 0, 2, 0)
            };
            // The icon frame stays in the default column 0, so only the body and the stamp need a
            // column set.
            Grid.SetColumn(body, 1);
            body.Children.Add(new Label
            {
                Style = (Style)GetStaticResource("LabelSecondaryBold"),
                Text = title
            });
            body.Children.Add(new Label
            {
                Style = (Style)GetStaticResource("LabelSecondary"),
                Text = message
            });
            row.Children.Add(body);

            // End alignment on both the stack and its labels keeps the date and time flush with
            // the right edge of the 80-unit column.
            var stamp = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(7, 0, 2, 0)
            };
            Grid.SetColumn(stamp, 2);
            stamp.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)GetStaticResource("LabelSecondary"),
                Text = date
            });
            stamp.Children.Add(new Label
            {
                HorizontalOptions = LayoutOptions.End,
                Style = (Style)GetStaticResource("LabelSecondaryBold"),
                Text = time
            });
            row.Children.Add(stamp);

            // The caller adds the returned grid straight into a section's stack, after a
            // separator.
            return row;
        }
    }
}
