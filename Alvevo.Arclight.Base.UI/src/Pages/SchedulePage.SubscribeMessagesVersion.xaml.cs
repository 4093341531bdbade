/*
 * Builds the schedule list page, a timeline of customer cards, and routes user actions to the
 * ScheduleViewModel. The constructor installs a code-built item template and binds the list to
 * ScheduledCustomersList. SubscribeMessages ties view-model notifications, list taps and
 * pull-to-refresh to the view model, keeping each subscription in Disposables. Search text reaches
 * FilterStore through a 200 ms timer. Each card reads its look from page or application resources
 * and swaps colours and styles when the item's IsEnabled value is true.
 */
#pragma warning disable RECS0165 // Asynchronous methods should return a Task instead of void

using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Helpers;
using System;
using Xamarin.Forms;
using Essential.Models;
using System.Collections.Concurrent;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SchedulePage : BaseContentPage<ScheduleViewModel>
    {
        public SchedulePage()
        {
            // Any failure while building the page goes to Analytics.TrackError, so the page is
            // still created, possibly without its template or items.
            try
            {
                InitializeComponent();
                SetFont();
                // The template is set before ItemsSource, so the items are laid out with the card
                // template from the start.
                ListView.ItemTemplate = CreateScheduledCustomerTemplate();
                ListView.ItemsSource = this.ViewModel.ScheduledCustomersList;
            }
            catch (Exception e)
            {
                Analytics.TrackError(e);
            }
        }

        /// <summary>
        /// Every subscription is stored in Disposables, which makes the page's subscription
        /// lifetime the same as the lifetime of that collection.
        /// </summary>
        protected override void SubscribeMessages()
        {
            Disposables.Add(this.ViewModel.OnSwitch.ToObservable().Subscribe(e =>
            {
                // OnSwitch only stops the pull-to-refresh spinner, so a refresh left running when
                // the view model switches does not keep spinning.
                PullToRefresh.IsBusy = false;
            }));

            Disposables.Add(this.ViewModel.OnSort.ToObservable().Subscribe(e =>
            {
                ListView.ScrollToFocussedItem();
            }));
			
			Disposables.Add(ListView.Rx().Command(nameof(ListView.ItemTapped)).Subscribe(e =>
            {
                // The tapped item must be a ScheduledCustomerItemViewModel, because the cast
                // throws for any other item type.
                ViewModel.SelectCustomerToView((ScheduledCustomerItemViewModel)((ItemTappedEventArgs)e.EventArgs).Item);
            }));
            // The handler is an async lambda, so the spinner stays busy until RefreshDataSync
            // finishes and the list has been reset.
            Disposables.Add(PullToRefresh.Rx().Command(nameof(PullToRefresh.Refreshing), true).Subscribe(async e =>
            {
                await ViewModel.RefreshDataSync(PdsRefreshType.Scheduling);
                // Reset runs only after the scheduling data refresh has been awaited, so the list
                // rebuilds from the refreshed data.
                ViewModel.ScheduledCustomersList.Reset();
				PullToRefresh.IsBusy = false;
            }));
        }
		
        /// <summary>
        /// This holds the pending search-filter timer between keystrokes. It is null before the
        /// first edit.
        /// </summary>
        Timer Debounce;

        /// <summary>
        /// The previous timer is disposed and dropped before a new 200 ms timer is created, and
        /// each timer captures the text as it was at that keystroke.
        /// </summary>
        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (Debounce is not null)
            {
                Debounce.Dispose();
                Debounce = null;
            }
            Debounce = new Timer(TimeSpan.FromMilliseconds(200), () => ViewModel.FilterStore(e.NewTextValue));
        }

        /// <summary>
        /// Keys are looked up in the page's own resources first, then in the application's. The
        /// method returns null when neither has the key.
        /// </summary>
        object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// The trigger binds to the IsEnabled path of the element's binding context, which is the
        /// item for template elements. When that value matches "True", the trigger applies the
        /// given value to the property. Callers can add more setters to the returned trigger.
        /// </summary>
        static DataTrigger CreateEnabledTrigger(Type targetType, BindableProperty property, object value)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding("IsEnabled"),
                Value = "True"
            };
            trigger.Setters.Add(new Setter { Property = property, Value = value });
            return trigger;
        }

        /// <summary>
        /// Template elements bind to the item by default. This source walks up the visual tree to
        /// the nearest binding context of type ScheduleViewModel, which lets card commands reach
        /// page-level commands.
        /// </summary>
        static RelativeBindingSource ScheduleViewModelSource()
        {
            return new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ScheduleViewModel));
        }

        DataTemplate CreateScheduledCustomerTemplate()
        {
            // The factory runs once per realised cell, so every card gets its own element tree and
            // triggers.
            return new DataTemplate(() =>
            {
                var dottedLine = new Xamarin.Forms.Shapes.Line
                {
                    Style = (Style)FindStaticResource("DottedLine")
                };

                var indicator = new Label
                {
                    Style = (Style)FindStaticResource("Indicator"),
                    TextColor = Color.Transparent
                };

                // The card is placed in timeline column 1, leaving column 0 for the dotted line
                // and the indicator.
                var panel = new SfBorder
                {
                    Margin = new Thickness(0, 0, 16, 8),
                    Padding = new Thickness(0)
                };
                Grid.SetColumn(panel, 1);
                panel.SetDynamicResource(SfBorder.BackgroundColorProperty, "LightGray");
                // The disabled style is the default. The trigger then swaps in RoundedPanel and a
                // white background while the item is enabled.
                panel.Style = (Style)FindStaticResource("RoundedPanelDisabled");
                var enabledPanelTrigger = CreateEnabledTrigger(typeof(SfBorder), VisualElement.StyleProperty, FindStaticResource("RoundedPanel"));
                enabledPanelTrigger.Setters.Add(new Setter { Property = SfBorder.BackgroundColorProperty, Value = Color.White });
                panel.Triggers.Add(enabledPanelTrigger);

                var content = new Grid
                {
                    Padding = new Thickness(10, 14),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    ColumnSpacing = 0
                };

                var details = new StackLayout();
                // A touch on the details area passes the whole item, bound as ".", to
                // GoToCustomerHistoryCommand on the page's view model.
                details.SetBinding(TouchEffect.CommandProperty, new Binding("GoToCustomerHistoryCommand", source: ScheduleViewModelSource()));
                details.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));
                details.SetValue(TouchEffect.NativeAnimationProperty, true);
                // The unboxing cast to Color throws if RippleColor is in neither resource
                // dictionary, so that key must exist. The same holds for DarkSuccessColor below.
                details.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)FindStaticResource("RippleColor"));
                details.SetValue(TouchEffect.NativeAnimationRadiusProperty, 200);

                var titleRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(titleRow, 0);

                var notVisitedIcon = new Label { FontSize = 18 };
                // The AutomationId is built from the company name, so a company named North gives
                // "iconNotVisistNorth".
                notVisitedIcon.SetBinding(Element.AutomationIdProperty, new Binding("CompanyName", stringFormat: "iconNotVisist{0}"));
                // The converter inverts IsVisited, so this icon and visitedIcon below are never
                // shown at the same time.
                notVisitedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisited", converter: (IValueConverter)FindStaticResource("InverseBoolConverter")));
                notVisitedIcon.MinimumWidthRequest = 14;
                notVisitedIcon.Style = (Style)FindStaticResource("IconFontArclight");
                notVisitedIcon.Text = "\uE85A";
                // The dynamic resource gives the disabled colour, and the trigger below replaces
                // it while the item is enabled.
                notVisitedIcon.SetDynamicResource(Label.TextColorProperty, "DarkGray");
                notVisitedIcon.VerticalTextAlignment = TextAlignment.Center;
                notVisitedIcon.Triggers.Add(CreateEnabledTrigger(typeof(Label), Label.TextColorProperty, FindStaticResource("LightGray")));
                titleRow.Children.Add(notVisitedIcon);

                var visitedIcon = new Label
                {
                    AutomationId = "iconVisited",
                    FontSize = 18
                };
                visitedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisited"));
                visitedIcon.MinimumWidthRequest = 14;
                visitedIcon.Style = (Style)FindStaticResource("IconFontArclight");
                visitedIcon.Text = "\uE8E1";
                visitedIcon.TextColor = (Color)FindStaticResource("DarkSuccessColor");
                visitedIcon.VerticalTextAlignment = TextAlignment.Center;
                titleRow.Children.Add(visitedIcon);

                var companyName = new Label
                {
                    AutomationId = "companyName",
                    FontSize = 14,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindStaticResource("LabelMain")
                };
                companyName.SetBinding(Label.TextProperty, new Binding("CompanyName"));
                companyName.SetDynamicResource(Label.TextColorProperty, "DarkGray");
                companyName.VerticalTextAlignment = TextAlignment.Center;
                // While the item is enabled, the company name text changes from the DarkGray
                // resource to the Black resource.
                companyName.Triggers.Add(CreateEnabledTrigger(typeof(Label), Label.TextColorProperty, FindStaticResource("Black")));
                titleRow.Children.Add(companyName);
                details.Children.Add(titleRow);

                var debtorCode = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Style = (Style)FindStaticResource("LabelSecondary")
                };
                debtorCode.SetBinding(Label.TextProperty, new Binding("DebtorCodeBranchString"));
                debtorCode.SetDynamicResource(Label.TextColorProperty, "DarkGray");
                debtorCode.VerticalTextAlignment = TextAlignment.Center;
                debtorCode.Triggers.Add(CreateEnabledTrigger(typeof(Label), Label.TextColorProperty, FindStaticResource("Black")));
                details.Children.Add(debtorCode);

                var checkInRow = new StackLayout();
                // The whole check-in row, icon and time, is hidden unless the item reports
                // HasCheckedInTime.
                checkInRow.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasCheckedInTime"));
                checkInRow.Orientation = StackOrientation.Horizontal;

                var checkInIcon = new Label
                {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindStaticResource("IconFontArclight"),
                    Text = "\uE884",
                    VerticalTextAlignment = TextAlignment.Center
                };
                checkInRow.Children.Add(checkInIcon);

                var checkInTime = new Label
                {
                    Style = (Style)FindStaticResource("LabelSecondary")
                };
                // The space after the colon is part of the custom format, so the shown text begins
                // with a space. Month and AM/PM names follow the current culture.
                checkInTime.SetBinding(Label.TextProperty, new Binding("CheckedInLocalDateTime", stringFormat: "{0: dd MMM yyyy h:mm tt}"));
                checkInTime.VerticalTextAlignment = TextAlignment.Center;
                checkInRow.Children.Add(checkInTime);
                details.Children.Add(checkInRow);
                content.Children.Add(details);

                var infoIcon = new Label
                {
                    Padding = new Thickness(8, 0),
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)FindStaticResource("IconFontArclight"),
                    Text = "\uE885"
                };
                // The info icon sits in the Auto-width second column, so the details area takes
                // the remaining width.
                Grid.SetColumn(infoIcon, 1);
                infoIcon.SetDynamicResource(Label.TextColorProperty, "DarkGray");
                infoIcon.VerticalTextAlignment = TextAlignment.Center;
                infoIcon.Triggers.Add(CreateEnabledTrigger(typeof(Label), Label.TextColorProperty, FindStaticResource("LightGray")));
                var infoTap = new TapGestureRecognizer();
                // A tap on the info icon runs SelectCustomerToViewInfoCommand with the item. This
                // is separate from the list's ItemTapped path, which calls SelectCustomerToView.
                infoTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectCustomerToViewInfoCommand", source: ScheduleViewModelSource()));
                infoTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                infoIcon.GestureRecognizers.Add(infoTap);
                content.Children.Add(infoIcon);

                panel.Content = content;

                var timeline = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };
                // All three children go into the timeline grid. The line and the indicator have no
                // column set, so they share column 0 beneath and above each other in adding order.
                timeline.Children.Add(dottedLine);
                timeline.Children.Add(indicator);
                timeline.Children.Add(panel);

                // The left margin of 16 matches the card's right margin of 16, so the timeline and
                // the card sit evenly inside the cell.
                var root = new StackLayout
                {
                    Margin = new Thickness(16, 0, 0, 0),
                    Spacing = 0
                };
                root.Children.Add(timeline);
                return root;
            });
        }
    }
}
