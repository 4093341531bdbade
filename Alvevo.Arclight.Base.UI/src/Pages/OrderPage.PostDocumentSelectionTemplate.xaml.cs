/*
 * Builds the row template for picking a post-document type on the order page. Each row shows a
 * disabled radio button that mirrors the item's IsSelected and a label bound to its DocumentType.
 * A tap anywhere on the row sends the row's item to the page view model's
 * PostDocumentSelectionCommand. Label styling is looked up by key, in page resources first and
 * then in application resources.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Resources;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Helpers;
using Syncfusion.XForms.Buttons;
using Alvevo.Arclight.Base.UI.BindingModels;
using Alvevo.Arclight.Base.UI.Elements;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {
        private DataTemplate CreatePostDocumentSelectionTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var radioButton = new SfRadioButton();
                // Each row gets its own name scope, so "radioButton" is registered once per row
                // rather than in a scope shared across the list.
                var nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);
                ((INameScope)nameScope).RegisterName("radioButton", radioButton);
                if (radioButton.StyleId == null)
                {
                    radioButton.StyleId = "radioButton";
                }

                var tapGesture = new TapGestureRecognizer();
                // The row's binding context is the item, so the binding walks up the tree to the
                // ancestor whose context is an OrderViewModel to reach the command.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("PostDocumentSelectionCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderViewModel))));
                // "." passes the whole row item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                layout.GestureRecognizers.Add(tapGesture);

                radioButton.SetValue(ToggleButton.PaddingProperty, new Thickness(6, 0));
                radioButton.AutomationId = "btnPostDocumentSelection";
                radioButton.SetDynamicResource(ToggleButton.CheckedColorProperty, "DarkSuccessColor");
                radioButton.SetBinding(ToggleButton.IsCheckedProperty, nameof(PostDocumentTypeSelectionItemViewModel.IsSelected));
                // Taps are handled by the row's gesture, and the check state only follows
                // IsSelected.
                radioButton.IsEnabled = false;
                layout.Children.Add(radioButton);

                var textLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var label = new Label
                {
                    AutomationId = "textPostDocumentSelection",
                    Style = FindStyle("LabelSecondaryBold"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, nameof(PostDocumentTypeSelectionItemViewModel.DocumentType));
                textLayout.Children.Add(label);
                layout.Children.Add(textLayout);

                return layout;
            });
        }

        /// <summary>
        /// Page resources win over application ones. The result is null when neither has the key or
        /// the value found is not a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value as Style;
            }

            object appValue = null;
            // With no current application or no resources, the lookup is skipped and appValue
            // stays null.
            Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue as Style;
        }
    }
}
