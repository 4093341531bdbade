/*
 * Builds in code the view for one date add-on row: a stack holding a title label, then an input
 * layout with a read-only entry and a trailing reset icon. Styles and colours come from
 * FindResource, which searches parentValues first and then the application resources, so
 * parentValues must be set before LoadDataTemplate runs.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.TextInputLayout;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
#pragma warning disable IDE1006, CA1822
        private sealed partial class DateAddonTemplateLoader
        {
            /// <summary>
            /// Resource scopes are searched in array order. The array must be non-null before
            /// FindResource runs, because the loop dereferences it.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Bindings have no explicit source, so they resolve against each row's BindingContext,
            /// which should expose RequiredText, TranslatedKey, Value, IsResetButtonVisible and the
            /// three commands.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var stack = new StackLayout { Style = (Style)FindResource("templateStackStyle") };

                var requiredSpan = new Span { TextColor = Color.Red };
                requiredSpan.SetBinding(Span.TextProperty, new Binding("RequiredText"));
                var keySpan = new Span();
                keySpan.SetBinding(Span.TextProperty, new Binding("TranslatedKey"));

                // Both spans share one FormattedString, so the required marker is drawn in red
                // right after the translated key.
                var titleLabel = new Label
                {
                    Style = (Style)FindResource("LabelMain"),
                    FormattedText = new FormattedString { Spans = { keySpan, requiredSpan } },
                };
                stack.Children.Add(titleLabel);

                var inputLayout = new SfTextInputLayout
                {
                    ShowCharCount = true,
                    Style = (Style)FindResource("InputLayoutEditor"),
                };

                var resetLabel = new Label { FontSize = 12 };
                resetLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsResetButtonVisible"));
                resetLabel.Style = (Style)FindResource("IconFontArclight");
                resetLabel.Text = "\uE85D";
                var resetTap = new TapGestureRecognizer();
                // A OneTime binding reads ResetCommand once for each binding context, so a later
                // change to that property is not picked up.
                resetTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ResetCommand", BindingMode.OneTime));
                resetLabel.GestureRecognizers.Add(resetTap);
                inputLayout.TrailingView = resetLabel;

                var dateEntry = new Entry();
                dateEntry.SetBinding(Entry.TextProperty, new Binding("Value"));
                // Typing is blocked, so a touch on the entry can only run the bound
                // SelectDateCommand through the touch effect.
                dateEntry.IsReadOnly = true;
                dateEntry.SetBinding(TouchEffect.CommandProperty, new Binding("SelectDateCommand"));
                TouchEffect.SetNativeAnimation(dateEntry, true);
                TouchEffect.SetNativeAnimationColor(dateEntry, (Color)FindResource("RippleColor"));
                inputLayout.InputView = dateEntry;

                stack.Children.Add(inputLayout);
                return stack;
            }

            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    // Earlier entries in parentValues win over later ones and over the application
                    // dictionary. Entries that are not VisualElements are skipped.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return appValue;

                // There is no fallback, so a missing key stops template creation.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
#pragma warning restore IDE1006, CA1822
    }
}
