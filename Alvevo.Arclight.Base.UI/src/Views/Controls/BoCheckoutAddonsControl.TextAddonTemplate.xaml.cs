/*
 * Builds the item template for a text add-on in the checkout add-ons control: a title label and a
 * character-counting editor, both bound to properties of the item's view model. Styles for these
 * views are looked up by key through a helper that checks the control's own resources before the
 * application's.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using ReactiveUI;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        private DataTemplate CreateTextAddonTemplate()
        {
            // The factory runs once for each rendered item, so every item gets its own views, and
            // the bindings resolve against that item's binding context.
            return new DataTemplate(() =>
            {
                var stack = new StackLayout { Style = GetStyleResource("templateStackStyle") };

                var titleLabel = new Label { Style = GetStyleResource("LabelMain") };
                var keySpan = new Span();
                keySpan.SetBinding(Span.TextProperty, nameof(CheckoutAddonTextItemViewModel.TranslatedKey));
                var requiredSpan = new Span();
                requiredSpan.SetBinding(Span.TextProperty, nameof(CheckoutAddonTextItemViewModel.RequiredText));
                requiredSpan.TextColor = Color.Red;
                var formattedText = new FormattedString();
                formattedText.Spans.Add(keySpan);
                // The span order puts the red required marker right after the key in a single
                // label.
                formattedText.Spans.Add(requiredSpan);
                titleLabel.FormattedText = formattedText;
                stack.Children.Add(titleLabel);

                var inputLayout = new SfTextInputLayout { ShowCharCount = true };
                inputLayout.Style = GetStyleResource("InputLayoutEditor");
                var remarkEditor = new Editor { AutomationId = "entryAdditionalInformationRemark" };
                // The editor's text is bound to Value, the add-on's entered text.
                remarkEditor.SetBinding(Editor.TextProperty, nameof(CheckoutAddonTextItemViewModel.Value));
                inputLayout.InputView = remarkEditor;
                stack.Children.Add(inputLayout);

                return stack;
            });
        }

        private Style GetStyleResource(string key)
        {
            // A key in the control's resources wins over one in the application's. A key missing
            // from both returns null, which leaves the view's default style. A non-Style value
            // stored under the key throws on the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return (Style)value;
            return null;
        }
    }
}
