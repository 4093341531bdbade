/*
 * Builds the visual tree for a template that shows one bound string. The root is a stack holding a
 * separator and a tappable label. The label's text is a space followed by the string. Tapping the
 * label runs ChangeStatusCommand on the nearest HistoryViewModel ancestor, with the same string as
 * the parameter. Both styles are looked up as static resources through ProvideStyle, which reads
 * parentValues, so that field must be set before LoadDataTemplate is called.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class HistoryPageSegmentView : Alvevo.Arclight.Base.UI.Views.BaseSimpleContentView
    {
        private sealed partial class ChangeStatusTemplateLoader
        {
            /// <summary>
            /// Outer ancestor objects that ProvideStyle places after the target and its parent; if
            /// it is null, reading its Length throws.
            /// </summary>
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var layout = new StackLayout();
                var nameScope = new NameScope();
                // The name scope is attached to the root and passed to every style lookup, so
                // resource resolution sees this template's scope.
                NameScope.SetNameScope(layout, nameScope);
                layout.Spacing = 0d;

                var separator = new BoxView
                {
                    Margin = new Thickness(0, 0, 0, 8)
                };
                separator.Style = ProvideStyle("Separator", separator, layout, nameScope, 796, 55);
                layout.Children.Add(separator);

                var changeStatusLabel = new Label
                {
                    Padding = new Thickness(0, 8, 0, 8),
                    AutomationId = "textChangeStatuses"
                };
                changeStatusLabel.Style = ProvideStyle("LabelMain", changeStatusLabel, layout, nameScope, 799, 36);

                var valueSpan = new Span();
                // An identity getter: the binding context itself is the string shown, and true
                // marks the read as successful.
                valueSpan.SetBinding(Span.TextProperty,
                    new TypedBinding<string, string>(value => (value, true), null, null));

                changeStatusLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = " " },
                        valueSpan
                    }
                };

                // ProvideValue is called without a service provider, so the ancestor search
                // happens later, when the binding resolves against the visual tree.
                var ancestorSource = ((IMarkupExtension<RelativeBindingSource>)new RelativeSourceExtension
                {
                    AncestorType = typeof(HistoryViewModel)
                }).ProvideValue(null);

                var changeStatusTap = new TapGestureRecognizer();
                changeStatusTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("ChangeStatusCommand", source: ancestorSource));
                // The tap passes the same string the span shows.
                changeStatusTap.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                    new TypedBinding<string, string>(value => (value, true), null, null));
                changeStatusLabel.GestureRecognizers.Add(changeStatusTap);

                layout.Children.Add(changeStatusLabel);
                return layout;
            }

            private Style ProvideStyle(string key, object target, object parent, INameScope nameScope, int line, int column)
            {
                // With three parentValues, parents has five slots: the values are copied into
                // indices 2 to 4, then the target goes in 0 and the layout in 1.
                var parents = new object[parentValues.Length + 2];
                Array.Copy(parentValues, 0, parents, 2, parentValues.Length);
                parents[0] = target;
                parents[1] = parent;

                var valueTarget = new SimpleValueTargetProvider(parents, VisualElement.StyleProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                serviceProvider.Add(typeof(IProvideValueTarget), valueTarget);
                serviceProvider.Add(typeof(IReferenceProvider), valueTarget);
                serviceProvider.Add(typeof(IXmlLineInfoProvider), new XmlLineInfoProvider(new XmlLineInfo(line, column)));

                // The cast throws if the resource under the key is not a Style.
                return (Style)new StaticResourceExtension { Key = key }.ProvideValue(serviceProvider);
            }
        }
    }
}
