/*
 * Builds, in code, a read-only row for one addon: a label whose title and red required-marker
 * spans are bound to the item, above a disabled editor inside a Syncfusion input layout that shows
 * the bound value. Styles come from a key lookup that checks the control's own resources before
 * the application's.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        object LoadDataTemplate()
        {
            StackLayout view0 = new StackLayout { Style = FindTemplateStyle("templateStackStyle") };

            Label view1 = new Label { Style = FindTemplateStyle("LabelMain") };
            // The AutomationId is built from Key, so a Key of "Tax" gives "titleTax".
            view1.SetBinding(Element.AutomationIdProperty, new Binding("Key", stringFormat: "title{0}"));

            Span view3 = new Span();
            view3.SetBinding(Span.TextProperty, "TranslatedKey");
            Span view4 = new Span
            {
                TextColor = Color.Red
            };
            view4.SetBinding(Span.TextProperty, "RequiredText");
            // Both spans share one label, so the required text follows the translated title on the
            // same line.
            FormattedString view2 = new FormattedString { Spans = { view3, view4 } };

            view1.FormattedText = view2;
            view0.Children.Add(view1);

            SfTextInputLayout view5 = new SfTextInputLayout { Style = FindTemplateStyle("InputLayoutEditor") };

            // Disabled so the value is shown but cannot be edited.
            Editor view6 = new Editor { IsEnabled = false };
            view6.SetBinding(Element.AutomationIdProperty, new Binding("Key", stringFormat: "text{0}"));
            view6.SetBinding(Editor.TextProperty, "Value");
            view5.InputView = view6;
            view0.Children.Add(view5);
            return view0;
        }

        /// <summary>
        /// Returns null when the key is missing in both places or its value is not a Style, which
        /// leaves the view unstyled.
        /// </summary>
        Style FindTemplateStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
                return value as Style;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
