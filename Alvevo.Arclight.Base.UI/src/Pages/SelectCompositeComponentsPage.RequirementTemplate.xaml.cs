/*
 * Builds, in code, the item template for a list of requirements. Each item is a stack of two
 * labels bound to the same IsEligible flag, and only one of them is visible at a time. The
 * not-fulfilled label uses a danger color and one icon, and the fulfilled label uses a success
 * color and another. Each label's text joins an icon glyph, a spacer and the bound Requirement
 * text. Resources are looked up on the page first, then on the application.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SelectCompositeComponentsPage : BaseContentPage<SelectCompositeComponentsViewModel>
    {
        private DataTemplate CreateRequirementTemplate()
        {
            // The factory runs once per item, so each item gets new labels whose bindings resolve
            // against that item's context.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();
                layout.Children.Add(CreateRequirementLabel("textRequirementsNotFulfilled", true, "DangerColor", "\uE85D"));
                layout.Children.Add(CreateRequirementLabel("textRequirementsFulfilled", false, "DarkSuccessColor", "\uE858"));
                return layout;
            });
        }

        private Label CreateRequirementLabel(string automationId, bool showWhenNotEligible, string colorKey, string icon)
        {
            var label = new Label
            {
                AutomationId = automationId,
                FontSize = 12
            };

            // The inverse converter shows the not-fulfilled label only when IsEligible is false,
            // so the two labels are mutually exclusive.
            label.SetBinding(VisualElement.IsVisibleProperty, showWhenNotEligible
                ? new Binding(nameof(CompositeComponentRequirement.IsEligible), converter: (IValueConverter)FindResource("InverseBoolConverter"))
                : new Binding(nameof(CompositeComponentRequirement.IsEligible)));
            label.TextColor = (Color)FindResource(colorKey);

            var requirementSpan = new Span
            {
                FontFamily = (string)FindResource("Montserrat-Regular"),
                FontSize = 12
            };
            requirementSpan.SetBinding(Span.TextProperty, nameof(CompositeComponentRequirement.Requirement));

            var text = new FormattedString();
            text.Spans.Add(new Span
            {
                FontFamily = (string)FindResource("FontArclight"),
                FontSize = 14,
                Text = icon
            });
            // Two spaces separate the glyph from the requirement text.
            text.Spans.Add(new Span { Text = "  " });
            text.Spans.Add(requirementSpan);

            label.FormattedText = text;
            return label;
        }

        private object FindResource(string key)
        {
            // A page-level entry takes precedence over an application entry with the same key, and
            // a key found in neither makes the indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
