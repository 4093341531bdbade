/*
 * Builds in code a swipeable row for one scanned serial number, whose binding context is the
 * serial number itself. Swiping left reveals a delete action. That action and the row's enabled
 * state are bound to the nearest ancestor NewSerialNumberViewModel rather than to the item. Styles
 * and colors come from FindResource, which checks the page's resources before the application's.
 */
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.SharedLibrary;
using Newtonsoft.Json;
using ReactiveUI;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewSerialNumberPage : BaseContentPage<NewSerialNumberViewModel>
    {
	    public NewSerialNumberPage ()
		{
			InitializeComponent ();
		}

        /// <summary>
        /// Hands the view model to the base page before the XAML content is loaded.
        /// </summary>
        public NewSerialNumberPage(NewSerialNumberViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assembles the delete swipe item first, then the label and separator content, and finally
        /// wraps both in a SwipeView.
        /// </summary>
        private View CreateScannedSerialNumberView()
        {
            var deleteTap = new TapGestureRecognizer();
            // The row's own context is just the serial number, so the command is looked up on the
            // closest ancestor whose BindingContext is a NewSerialNumberViewModel.
            deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("DeleteScannedSerialNumberCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewSerialNumberViewModel))));
            // "." passes the row's item, so the command receives the serial number to remove.
            deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var deleteLabel = new Label
            {
                AutomationId = "btnDelete",
                Style = (Style)FindResource("IconFontArclight"),
                Text = "\uE863",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 100d
            };
            deleteLabel.GestureRecognizers.Add(deleteTap);

            var deleteLayout = new StackLayout
            {
                BackgroundColor = (Color)FindResource("DangerColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            deleteLayout.Children.Add(deleteLabel);

            var deleteItems = new SwipeItems();
            deleteItems.Add(new SwipeItemView { Content = deleteLayout });

            var serialNumberLabel = new Label
            {
                AutomationId = "textSerialNumber",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)FindResource("LabelMainBold")
            };
            // The label shows the bound item itself rather than a property of it.
            serialNumberLabel.SetBinding(Label.TextProperty, new Binding("."));

            var serialNumberLayout = new StackLayout
            {
                Margin = new Thickness(0d),
                Padding = new Thickness(16d),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d
            };
            serialNumberLayout.Children.Add(serialNumberLabel);

            var separator = new BoxView
            {
                Margin = new Thickness(16d, 0d),
                Style = (Style)FindResource("Separator")
            };

            var contentLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0d
            };
            contentLayout.Children.Add(serialNumberLayout);
            contentLayout.Children.Add(separator);

            var swipeView = new SwipeView
            {
                RightItems = deleteItems,
                Content = contentLayout
            };
            // When CanScanBarcode is false, the whole row is disabled, including swiping to
            // delete.
            swipeView.SetBinding(VisualElement.IsEnabledProperty,
                new Binding("CanScanBarcode", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewSerialNumberViewModel))));

            return swipeView;
        }

        /// <summary>
        /// Page-level resources take precedence, and the application's dictionary is only the
        /// fallback. Its indexer throws if the key exists in neither.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
	}
}
