/*
 * Builds the view in code: a header with supplier logo, names and sign-out, then an offline-mode
 * toggle, a list of menu items grouped by MenuCategory, and a footer, all bound to the binding
 * context.
 */
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Resources;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class MorePageSegmentView : ContentView
    {
        /// <summary>
        /// The menu list binds its HeightRequest to this layout's Height.
        /// </summary>
        private StackLayout stkLayout;

        public MorePageSegmentView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads application-level resources only.
        /// </summary>
        private static object FindResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            var rootGrid = new Grid
            {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, *"),
                RowSpacing = 0d,
                Style = (Style)FindResource("BaseGrid")
            };

            // Header
            var headerGrid = new Grid
            {
                Padding = new Thickness(16d, 12d),
                Background = (Brush)FindResource("BoGradientBrush"),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*,Auto"),
                ColumnSpacing = 8d
            };
            var iosTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = new Binding("IsIos"),
                Value = "True"
            };
            iosTrigger.Setters.Add(new Setter
            {
                Property = Layout.PaddingProperty,
                Value = new Thickness(16d, 48d, 12d, 16d)
            });
            headerGrid.Triggers.Add(iosTrigger);

            var logoBorder = new SfBorder
            {
                BackgroundColor = Color.White,
                Style = (Style)FindResource("SFBorderImage"),
                BorderWidth = 0d,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(logoBorder, 0);
            var supplierLogo = new CachedImage
            {
                HeightRequest = 32d,
                WidthRequest = 32d
            };
            supplierLogo.SetBinding(CachedImage.SourceProperty, new Binding("SupplierLogoUrl", BindingMode.OneTime));
            logoBorder.Content = supplierLogo;
            headerGrid.Children.Add(logoBorder);

            var namesLayout = new StackLayout
            {
                Spacing = 0d,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(namesLayout, 1);

            var supplierNameLabel = new Label
            {
                Style = (Style)FindResource("LabelMain"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            supplierNameLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            supplierNameLabel.SetBinding(Label.TextProperty, "SupplierName");
            namesLayout.Children.Add(supplierNameLabel);

            var userNameLabel = new Label
            {
                Style = (Style)FindResource("LabelSecondary"),
                LineBreakMode = LineBreakMode.TailTruncation,
                MaxLines = 2,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            userNameLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            userNameLabel.SetBinding(Label.TextProperty, "UserName");
            namesLayout.Children.Add(userNameLabel);
            headerGrid.Children.Add(namesLayout);

            var signOutButton = new SfButton
            {
                AutomationId = "btnSignOut",
                FontFamily = (string)FindResource("FontArclight"),
                FontSize = (double)FindResource("FontArclightSize"),
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Style = (Style)FindResource("HeaderButton"),
                Text = "\uE80D"
            };
            Grid.SetColumn(signOutButton, 2);
            signOutButton.SetBinding(SfButton.CommandProperty, new Binding("SignOutCommand", BindingMode.OneTime));
            signOutButton.SetDynamicResource(SfButton.TextColorProperty, "PrimaryTextColor");
            headerGrid.Children.Add(signOutButton);
            rootGrid.Children.Add(headerGrid);

            // Body
            stkLayout = new StackLayout
            {
                StyleId = "stkLayout",
                Spacing = 0d
            };
            Grid.SetRow(stkLayout, 1);

            var offlineModeLayout = new StackLayout
            {
                Margin = new Thickness(16d, 16d, 8d, 16d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            offlineModeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsOfflineModeButtonVisible");

            var offlineModeLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelMain"),
                Text = (string)new TranslateExtension { Text = "OfflineMode" }.ProvideValue(null),
                VerticalTextAlignment = TextAlignment.Center
            };
            offlineModeLayout.Children.Add(offlineModeLabel);

            var toggleGrid = new Grid();
            toggleGrid.SetBinding(TouchEffect.CommandProperty, "ToggleOfflineModeCommand");

            var toggleOnImage = new SvgCachedImage
            {
                Aspect = Aspect.AspectFit,
                AutomationId = "toggleOfflineMode",
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 44d
            };
            toggleOnImage.SetBinding(VisualElement.IsVisibleProperty, "IsOfflineMode");
            toggleOnImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.toogle_btn_on.svg"));
            toggleGrid.Children.Add(toggleOnImage);

            var toggleOffImage = new SvgCachedImage
            {
                Aspect = Aspect.AspectFit,
                AutomationId = "toggleOfflineMode",
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 44d
            };
            toggleOffImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsOfflineMode", converter: (IValueConverter)FindResource("InverseBoolConverter")));
            toggleOffImage.SetValue(CachedImage.SourceProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.toogle_btn_off.svg"));
            toggleGrid.Children.Add(toggleOffImage);
            offlineModeLayout.Children.Add(toggleGrid);
            stkLayout.Children.Add(offlineModeLayout);

            var menuListView = new SfListView
            {
                AutoFitMode = AutoFitMode.Height,
                SelectionBackgroundColor = Color.Transparent,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None
            };
            menuListView.SetBinding(VisualElement.HeightRequestProperty, new Binding("Height", source: stkLayout));
            menuListView.SetBinding(SfListView.ItemsSourceProperty, "SettingMenuItems");
            menuListView.SetBinding(SfListView.TapCommandProperty, "SelectSettingMenuItemCommand");
            menuListView.Behaviors.Add(new SfListViewAnimationBehavior());

            var menuDataSource = new Syncfusion.DataSource.DataSource();
            menuDataSource.GroupDescriptors.Add(new Syncfusion.DataSource.GroupDescriptor { PropertyName = "MenuCategory" });
            menuListView.SetValue(SfListView.DataSourceProperty, menuDataSource);
            menuListView.SetValue(SfListView.GroupHeaderTemplateProperty, new DataTemplate(LoadGroupHeaderTemplate));
            menuListView.SetValue(SfListView.ItemTemplateProperty, new DataTemplate(LoadMenuItemTemplate));
            stkLayout.Children.Add(menuListView);

            var separator = new BoxView
            {
                Style = (Style)FindResource("Separator")
            };
            stkLayout.Children.Add(separator);

            // Footer
            var footerLayout = new StackLayout
            {
                Padding = (Thickness)FindResource("SpacingSize"),
                Orientation = StackOrientation.Horizontal
            };
            footerLayout.SetBinding(VisualElement.IsVisibleProperty, "IsB2B");

            var appLogo = new SvgCachedImage
            {
                Aspect = Aspect.AspectFit,
                WidthRequest = 30d
            };
            appLogo.SetBinding(CachedImage.SourceProperty, "AppLogoPath");
            footerLayout.Children.Add(appLogo);

            var appVersionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("LabelSecondary"),
                VerticalOptions = LayoutOptions.Center
            };
            appVersionLabel.SetBinding(Label.TextProperty, "AppVersion");
            footerLayout.Children.Add(appVersionLabel);

            var viewDetailsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = (Style)FindResource("LabelSecondary"),
                Text = (string)new TranslateExtension { Text = "ViewDetails" }.ProvideValue(null),
                VerticalOptions = LayoutOptions.Center
            };
            viewDetailsLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            var viewDetailsTap = new TapGestureRecognizer();
            viewDetailsTap.SetBinding(TapGestureRecognizer.CommandProperty, "ViewReleaseNotesCommand");
            viewDetailsLabel.GestureRecognizers.Add(viewDetailsTap);
            footerLayout.Children.Add(viewDetailsLabel);
            stkLayout.Children.Add(footerLayout);

            rootGrid.Children.Add(stkLayout);
            Content = rootGrid;
        }
    }
}
