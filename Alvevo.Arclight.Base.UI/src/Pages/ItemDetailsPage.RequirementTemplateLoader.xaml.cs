/*
 * Builds the content for one requirement entry entirely in code: a StackLayout holding two labels
 * bound to the same IsEligible value, so only one of them is visible at a time. Each label shows
 * an icon glyph, a two-space gap and the bound Requirement text. All fonts, colors and the
 * converter come from the application resources. Each call creates new controls.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        private sealed partial class RequirementTemplates
        {
            internal sealed partial class RequirementTemplateLoader
            {
                internal object LoadDataTemplate()
                {
                    // The resource lookups below throw if a key is missing, and the casts assume
                    // each resource is a string, an IValueConverter or a Color.
                    var resources = Application.Current.Resources;

                    var notFulfilledRequirementSpan = new Span
                    {
                        FontFamily = (string)resources["Montserrat-Regular"],
                        FontSize = 12
                    };
                    // Requirement is resolved against the binding context that the layout passes
                    // down to its children.
                    notFulfilledRequirementSpan.SetBinding(Span.TextProperty, "Requirement");

                    var requirementsNotFulfilled = new Label
                    {
                        AutomationId = "textRequirementsNotFulfilled",
                        FontSize = 12
                    };
                    // The converter inverts IsEligible, so this label shows only when the value is
                    // false, while the label built below shows when it is true.
                    requirementsNotFulfilled.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEligible", converter: (IValueConverter)resources["InverseBoolConverter"]));
                    // The spans set no color of their own, so this color applies to the icon and
                    // the text alike.
                    requirementsNotFulfilled.TextColor = (Color)resources["DangerColor"];
                    requirementsNotFulfilled.FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span
                            {
                                // Icon glyph from the icon font, sized 14 against the 12-point
                                // text and followed by two spaces as a gap.
                                FontFamily = (string)resources["FontArclight"],
                                FontSize = 14,
                                Text = "\ue85d"
                            },
                            new Span
                            {
                                Text = "  "
                            },
                            notFulfilledRequirementSpan
                        }
                    };

                    var fulfilledRequirementSpan = new Span
                    {
                        FontFamily = (string)resources["Montserrat-Regular"],
                        FontSize = 12
                    };
                    fulfilledRequirementSpan.SetBinding(Span.TextProperty, "Requirement");

                    var requirementsFulfilled = new Label
                    {
                        AutomationId = "textRequirementsFulfilled",
                        FontSize = 12
                    };
                    // Bound directly with no converter, so this label is visible when IsEligible
                    // is true.
                    requirementsFulfilled.SetBinding(VisualElement.IsVisibleProperty, "IsEligible");
                    requirementsFulfilled.TextColor = (Color)resources["DarkSuccessColor"];
                    requirementsFulfilled.FormattedText = new FormattedString
                    {
                        Spans =
                        {
                            new Span
                            {
                                FontFamily = (string)resources["FontArclight"],
                                FontSize = 14,
                                Text = "\ue858"
                            },
                            new Span
                            {
                                Text = "  "
                            },
                            fulfilledRequirementSpan
                        }
                    };

                    // Both labels are always added; an invisible child takes no space, so the row
                    // looks like a single line.
                    var layout = new StackLayout();
                    layout.Children.Add(requirementsNotFulfilled);
                    layout.Children.Add(requirementsFulfilled);
                    return layout;
                }
            }
        }
    }
}
