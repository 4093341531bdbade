/*
 * Supplies the order page's data templates as private properties, and each read builds a new
 * DataTemplate object. The note template binds each note view's attachment command to
 * ViewAttachmentCommand on the nearest ancestor whose binding context is an OrderViewModel, since
 * a list item's own context is its item rather than the page's view model. The empty-notes
 * template builds a centred label whose style comes from FindStyle, which checks the page's
 * resources before the application's.
 */
using Alvevo.Arclight.Base.UI.Pages.PopupWindow.Templates;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.UI.Views.Templates;
using MvvmCross.Forms.Presenters.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : BaseContentPage<Core.ViewModels.OrderViewModel>
	{
        public OrderPage()
        {
            InitializeComponent();
		}

        private DataTemplate GeneralPopupWindowDataTemplate =>
            new DataTemplate(() => new GeneralPopupWindowTemplate());

        private DataTemplate AlertPopupWindowDataTemplate =>
            new DataTemplate(() => new AlertPopupWindowTemplate());

        private DataTemplate DocumentTransferItemTemplate =>
            new DataTemplate(() => new DocumentTransferItemView());

        private DataTemplate OrderNoteItemTemplate =>
            new DataTemplate(() =>
            {
                var orderNoteView = new OrderNoteItemView
                {
                    StyleId = "OrderNoteTemplate"
                };
                orderNoteView.SetBinding(
                    OrderNoteItemView.AttachmentCommandProperty,
                    new Binding(
                        "ViewAttachmentCommand",
                        source: new RelativeBindingSource(
                            RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(Core.ViewModels.OrderViewModel))));
                orderNoteView.SetValue(OrderNoteItemView.IsExpandableProperty, false);
                return orderNoteView;
            });

        private DataTemplate NoOrderNotesTemplate =>
            new DataTemplate(() =>
            {
                // The text comes from calling the translate extension's ProvideValue directly with
                // a null service provider, and the cast to string throws if that returns a
                // non-string object.
                var messageLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = FindStyle("LabelMain"),
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NoOrderNotes" }).ProvideValue(null),
                    VerticalOptions = LayoutOptions.Center
                };

                // TranslationY shifts the grid up 5 units after layout without changing the space
                // it takes in the layout.
                var container = new Grid
                {
                    Padding = new Thickness(20d),
                    HorizontalOptions = LayoutOptions.Center,
                    TranslationY = -5d,
                    VerticalOptions = LayoutOptions.Center
                };
                container.Children.Add(messageLabel);
                return container;
            });

        private Style FindStyle(string key)
        {
            // A key found here is returned without falling back to application resources, and `as
            // Style` yields null when the stored value is not a Style.
            if (Resources != null && Resources.TryGetValue(key, out var pageStyle))
                return pageStyle as Style;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appStyle))
                return appStyle as Style;

            // A null result leaves the label without an explicit style.
            return null;
        }
    }
}
