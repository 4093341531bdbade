/*
 * Builds the trip summary page's layout in code. It adds a title bar and a grid with a loading bar
 * on top, and below it either a trip summary list or an empty-state message, depending on
 * IsLatestTripSummaryAvailable.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.ThemeThumbs;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class TripSummaryPage : BaseContentPage<TripSummaryViewModel>
    {
        public TripSummaryPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each loader gets its parentValues only after its DataTemplate exists, because that array
        /// holds the template itself.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;

            SetBinding(TitleProperty, new Binding("Title"));
            SetValue(IsTopBarVisibleProperty, true);
            NavigationPage.SetHasNavigationBar(this, false);

            var documentItemTemplateLoader = new DocumentItemTemplateLoader { root = this };
            var documentItemTemplate = new DataTemplate(documentItemTemplateLoader.LoadDataTemplate);
            documentItemTemplateLoader.parentValues = new object[] { documentItemTemplate, this };
            Resources.Add("DocumentItemTemplate", documentItemTemplate);

            var tripSummaryTemplateLoader = new TripSummaryTemplateLoader { root = this };
            var tripSummaryTemplate = new DataTemplate(tripSummaryTemplateLoader.LoadDataTemplate);
            tripSummaryTemplateLoader.parentValues = new object[] { tripSummaryTemplate, this };
            Resources.Add("TripSummaryTemplate", tripSummaryTemplate);

            var topBarGrid = new Grid { RowSpacing = 0 };
            topBarGrid.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            topBarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var locationTitleLabel = new Label
            {
                AutomationId = "textLocationTitle",
                Style = (Style)Application.Current.Resources["HeaderTitleLeft"]
            };
            locationTitleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            topBarGrid.Children.Add(locationTitleLabel);

            SetValue(TopBarContentProperty, topBarGrid);

            var mainGrid = new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["GreyBaseBackground"],
                RowSpacing = 0
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var loadingProgressBar = new SfLinearProgressBar();
            Grid.SetRow(loadingProgressBar, 0);
            loadingProgressBar.SetBinding(IsVisibleProperty, new Binding("IsLoading"));
            mainGrid.Children.Add(loadingProgressBar);

            var emptyStateLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(emptyStateLayout, 1);
            emptyStateLayout.SetBinding(IsVisibleProperty, new Binding(
                "IsLatestTripSummaryAvailable",
                converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"]));
            emptyStateLayout.Children.Add(new EmptySearchView());

            var noDocumentsLabel = new Label
            {
                AutomationId = "textNoDocumentsFound",
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)Application.Current.Resources["LabelMain"],
                Text = (string)new TranslateExtension { Text = "NoDocumentsFound" }.ProvideValue(null),
                VerticalTextAlignment = TextAlignment.Center
            };
            emptyStateLayout.Children.Add(noDocumentsLabel);
            mainGrid.Children.Add(emptyStateLayout);

            var listView = new SfListView
            {
                AutoFitMode = AutoFitMode.Height,
                AutomationId = "textOrderItems",
                BackgroundColor = Color.White,
                IsScrollBarVisible = true,
                ItemTemplate = tripSummaryTemplate,
                SelectionBackgroundColor = Color.Transparent,
                SelectionMode = SelectionMode.None
            };
            Grid.SetRow(listView, 1);
            listView.SetBinding(IsVisibleProperty, new Binding("IsLatestTripSummaryAvailable"));
            listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("TripSummaryModels"));
            listView.SetBinding(SfListView.TapCommandProperty, new Binding("SelectItemCommand"));
            listView.Behaviors.Add(new SfListViewAnimationBehavior());
            orderListView = listView;
            mainGrid.Children.Add(listView);

            Content = mainGrid;
        }
    }
}
