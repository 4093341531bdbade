/*
 * Builds the visual tree for one post-document-type row in code: a horizontal layout holding a
 * disabled radio button and a label, both bound to the row's item view model. Tapping anywhere on
 * the row runs PostDocumentSelectionCommand on the nearest ancestor binding context of type
 * OrderViewModel. Styles are looked up first in the resources of the parentValues elements, then
 * in the application's resources.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        private sealed partial class PostDocumentTypeItemTemplate
        {
            internal object LoadDataTemplate()
            {
                var rootLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Gives each row its own name scope, so the "radioButton" name registered below
                // resolves within that row and does not clash across rows.
                var nameScope = new NameScope();
                NameScope.SetNameScope(rootLayout, nameScope);

                var radioButton = new SfRadioButton();
                ((INameScope)nameScope).RegisterName("radioButton", radioButton);
                if (radioButton.StyleId == null)
                    radioButton.StyleId = "radioButton";

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("PostDocumentSelectionCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderViewModel))));
                // The "." path passes the row's own binding context, the item view model, as the
                // command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                rootLayout.GestureRecognizers.Add(tapGesture);

                radioButton.SetValue(ToggleButton.PaddingProperty, new Thickness(6d, 0d));
                radioButton.AutomationId = "btnPostDocumentSelection";
                radioButton.SetDynamicResource(ToggleButton.CheckedColorProperty, "DarkSuccessColor");
                radioButton.SetBinding(ToggleButton.IsCheckedProperty, nameof(PostDocumentTypeSelectionItemViewModel.IsSelected));
                // Disabled so the button cannot toggle by itself; its checked state comes only
                // from the IsSelected binding, and selection goes through the row's tap gesture.
                radioButton.IsEnabled = false;
                rootLayout.Children.Add(radioButton);

                var textLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var documentTypeLabel = new Label
                {
                    AutomationId = "textPostDocumentSelection",
                    Style = FindStaticResource("LabelSecondaryBold") as Style
                };
                documentTypeLabel.SetBinding(Label.TextProperty, nameof(PostDocumentTypeSelectionItemViewModel.DocumentType));
                documentTypeLabel.VerticalTextAlignment = TextAlignment.Center;
                textLayout.Children.Add(documentTypeLabel);

                rootLayout.Children.Add(textLayout);
                return rootLayout;
            }

            /// <summary>
            /// Returns the first match found by walking parentValues in order, skipping entries
            /// that are not VisualElements. It then falls back to Application.Current resources,
            /// and returns null if neither source has the key.
            /// </summary>
            private object FindStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                return null;
            }
        }
    }
}
