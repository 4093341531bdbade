/*
 * Builds the reward page in code: a title bar, a two-segment tab bound two-way to
 * SelectedDocumentViewGroupIndex, and a pull-to-refresh list of FilteredCouponList items. The
 * constructor then binds the page's title and menu to the view model.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserRewardPage : BaseContentPage<UserRewardViewModel>
    {
        public UserRewardPage()
        {
            InitializeComponent();
            this.SetBinding(TitleProperty, "Title");
            HideBackButton = false;
            IsMenuButtonVisible = false;
            this.SetBinding(IsMenuVisibleProperty, "IsMenuVisible");
            IsTopBarVisible = true;
            // The native bar is hidden, so the title label in TopBarContent, shown by
            // IsTopBarVisible, is what displays the title.
            NavigationPage.SetHasNavigationBar(this, false);
            
            this.SetBinding(ShowMenuCommandProperty, "ShowMenuCommand");
        }

        /// <summary>
        /// The hidden progress bar shares row 1 with the refresh view and sits over its top.
        /// </summary>
        private void InitializeComponent()
        {
            var refreshViewStyle = new Style(typeof(RefreshView));
            refreshViewStyle.Setters.Add(new Setter { Property = RefreshView.CommandProperty, Value = new Binding("ReloadCommand") });
            refreshViewStyle.Setters.Add(new Setter { Property = RefreshView.IsRefreshingProperty, Value = new Binding("IsRefreshing") });
            refreshViewStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            refreshViewStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            Resources.Add("refreshViewStyle", refreshViewStyle);

            var titleLabel = new Label
            {
                Style = (Style)Application.Current.Resources["HeaderTitleLeft"],
                Padding = new Thickness(0, 15)
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");

            var topBar = new Grid { RowSpacing = 0 };
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            topBar.Children.Add(titleLabel);
            SetValue(TopBarContentProperty, topBar);

            var segmentedControl = new SfSegmentedControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["SegmentedTab"],
                VisibleSegmentsCount = 2
            };
            segmentedControl.SetBinding(SfSegmentedControl.ItemsSourceProperty, "ItemCollection");
            segmentedControl.SetBinding(SfSegmentedControl.SelectedIndexProperty, "SelectedDocumentViewGroupIndex", BindingMode.TwoWay);

            var segmentBar = new StackLayout
            {
                Background = (Brush)Application.Current.Resources["BoGradientBrush"]
            };
            Grid.SetRow(segmentBar, 0);
            segmentBar.Children.Add(segmentedControl);

            var couponList = new StackLayout
            {
                Padding = new Thickness(16, 8, 16, 0),
                Spacing = 2
            };
            couponList.SetBinding(BindableLayout.ItemsSourceProperty, "FilteredCouponList");
            BindableLayout.SetItemTemplate(couponList, new DataTemplate(CreateRedeemedCouponItemView));

            var scrollView = new ScrollView
            {
                BackgroundColor = Color.White,
                Content = couponList
            };

            var refreshView = new RefreshView
            {
                Style = refreshViewStyle,
                Content = scrollView
            };
            Grid.SetRow(refreshView, 1);

            var progressBar = new SfLinearProgressBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(progressBar, 1);

            var contentGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0,
                BackgroundColor = (Color)Application.Current.Resources["GreyBaseBackground"],
                Style = (Style)Application.Current.Resources["BaseGrid"]
            };
            Grid.SetRow(contentGrid, 0);
            contentGrid.Children.Add(segmentBar);
            contentGrid.Children.Add(refreshView);
            contentGrid.Children.Add(progressBar);

            var rootGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["GreyBaseBackground"],
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0
            };
            rootGrid.Children.Add(contentGrid);

            Content = rootGrid;
        }
    }
}
