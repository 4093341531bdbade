/*
 * Builds in code the visual tree for the delete action of a cart line. The tree is a full-size
 * grid with a danger-coloured background and a 12-unit bottom margin, holding a centred white icon
 * label. A tap on that grid runs the delete command of the nearest ancestor whose binding context
 * is the cart view model, and passes the line's own binding context as the parameter.
 */
namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class StockOperationCartPageSegmentView : global::Alvevo.Arclight.Base.UI.Views.BaseSimpleContentView
    {
        private sealed partial class DeleteLineTemplateLoader
        {
            internal object LoadDataTemplate()
            {
                // Each call creates a new root with its own name scope, so every item built from
                // the template gets a separate tree.
                var DataTemplateRoot = new global::Xamarin.Forms.Grid(); global::Xamarin.Forms.Internals.NameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(DataTemplateRoot, nameScope);
                DataTemplateRoot.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                DataTemplateRoot.SetValue(global::Xamarin.Forms.View.MarginProperty, new global::Xamarin.Forms.Thickness(0.0, 0.0, 0.0, 12.0));
                // A dynamic resource, unlike SetValue, keeps the colour in step with later changes
                // to "DangerColor".
                DataTemplateRoot.SetDynamicResource(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "DangerColor");
                DataTemplateRoot.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                DataTemplateRoot.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Fill);
                // TapGestureRecognizer
                var TapGestureRecognizer = new global::Xamarin.Forms.TapGestureRecognizer();
                // The item's own context is the line, so the command is taken from the
                // StockOperationCartViewModel ancestor. Without such an ancestor the command stays
                // null and a tap does nothing.
                TapGestureRecognizer.SetBinding(
                    global::Xamarin.Forms.TapGestureRecognizer.CommandProperty,
                    new global::Xamarin.Forms.Binding(
                        "DeleteItemCommand",
                        source: new global::Xamarin.Forms.RelativeBindingSource(
                            global::Xamarin.Forms.RelativeBindingSourceMode.FindAncestorBindingContext,
                            typeof(global::Alvevo.Arclight.Base.Core.ViewModels.StockOperationCartViewModel))));
                // "." passes the item's whole binding context, the line to delete.
                TapGestureRecognizer.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new global::Xamarin.Forms.Binding("."));
                DataTemplateRoot.GestureRecognizers.Add(TapGestureRecognizer);
                // Grid
                var Grid = new global::Xamarin.Forms.Grid();
                Grid.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                Grid.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                // Label
                var Label = new global::Xamarin.Forms.Label();
                // The fixed AutomationId lets UI automation locate this delete control.
                Label.SetValue(global::Xamarin.Forms.Element.AutomationIdProperty, "btnDeleteProduct");
                Label.SetDynamicResource(global::Xamarin.Forms.VisualElement.StyleProperty, "IconFontArclight");
                // The glyph renders through the icon-font style set just above, in white against
                // the danger background.
                Label.SetValue(global::Xamarin.Forms.Label.TextProperty, "\uE863");
                Label.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.White);
                Grid.Children.Add(Label);
                DataTemplateRoot.Children.Add(Grid);
                return DataTemplateRoot;
            }
        }

        private sealed partial class ep
        {
            internal object[] parentValues;
            internal StockOperationCartPageSegmentView root;
        }
    }
}
