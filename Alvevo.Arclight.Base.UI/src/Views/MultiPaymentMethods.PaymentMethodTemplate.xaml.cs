/*
 * Builds, in code, the row view that shows one payment method in a list of payments. It also
 * provides the resource lookup that this view uses for its styles and its converter.
 * LoadPaymentMethodTemplate creates a fresh grid on each call and binds every child to the
 * properties of that row's binding context. FindResource resolves each style or converter key at
 * the moment the row is built, so the results depend on where the control sits in the element tree
 * at that time.
 */
namespace Alvevo.Arclight.Base.UI.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class MultiPaymentMethods : global::Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// The grid is returned as an object. Each call creates a new set of controls, so rows
        /// never share child elements.
        /// </summary>
        private object LoadPaymentMethodTemplate()
        {
            // Column 0 holds the icon, column 1 the name, which takes the remaining width, column
            // 2 the amount and column 3 the remove glyph. Row 1 holds only the details stack,
            // placed under the name.
            var rootGrid = new global::Xamarin.Forms.Grid();
            rootGrid.Padding = new global::Xamarin.Forms.Thickness(0d, 8d);
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rootGrid.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Zero row spacing lets row 1 take up no height when both detail labels are hidden,
            // since that row is Auto-sized.
            rootGrid.RowSpacing = 0d;
            rootGrid.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Start;

            // No row or column is set here, so the icon falls into the grid's default cell at row
            // 0, column 0.
            var methodIcon = new global::FFImageLoading.Svg.Forms.SvgCachedImage();
            methodIcon.Margin = new global::Xamarin.Forms.Thickness(0d, 0d, 6d, 0d);
            methodIcon.Aspect = global::Xamarin.Forms.Aspect.AspectFit;
            methodIcon.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Start;
            methodIcon.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, "SvgIconPath");
            methodIcon.WidthRequest = 20d;

            // The two triggers choose the image source from IsNewPayment. When it matches "True",
            // the source is bound again to SvgIconPath. When it matches "False", the source
            // becomes a fixed embedded SVG resource instead.
            var newPaymentTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::FFImageLoading.Svg.Forms.SvgCachedImage));
            newPaymentTrigger.Binding = new Binding("IsNewPayment");
            newPaymentTrigger.Value = "True";
            newPaymentTrigger.Setters.Add(new global::Xamarin.Forms.Setter
            {
                Property = global::FFImageLoading.Forms.CachedImage.SourceProperty,
                Value = new Binding("SvgIconPath")
            });
            methodIcon.Triggers.Add(newPaymentTrigger);

            var existingPaymentTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::FFImageLoading.Svg.Forms.SvgCachedImage));
            existingPaymentTrigger.Binding = new Binding("IsNewPayment");
            existingPaymentTrigger.Value = "False";
            existingPaymentTrigger.Setters.Add(new global::Xamarin.Forms.Setter
            {
                Property = global::FFImageLoading.Forms.CachedImage.SourceProperty,
                Value = new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.PaymentMethods.CreditNote.svg")
            });
            methodIcon.Triggers.Add(existingPaymentTrigger);
            rootGrid.Children.Add(methodIcon);

            var methodNameLabel = new global::Xamarin.Forms.Label();
            methodNameLabel.AutomationId = "textPaymentMethod";
            global::Xamarin.Forms.Grid.SetColumn(methodNameLabel, 1);
            methodNameLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
            methodNameLabel.Style = (global::Xamarin.Forms.Style)FindResource("LabelMain");
            // The "." path hands the whole binding context to the converter, so the name text can
            // depend on any property of the payment, not just one.
            methodNameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty,
                new Binding(".", converter: (global::Xamarin.Forms.IValueConverter)FindResource("MultiPaymentMethodNameConverter")));
            methodNameLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
            rootGrid.Children.Add(methodNameLabel);

            var amountLabel = new global::Alvevo.Arclight.Base.UI.Elements.PriceLabel();
            amountLabel.AutomationId = "textPaymentAmount";
            global::Xamarin.Forms.Grid.SetColumn(amountLabel, 2);
            // The currency symbol and OutstandingAmount are bound separately, so PriceLabel can
            // format the amount with the symbol of each row.
            amountLabel.SetBinding(global::Alvevo.Arclight.Base.UI.Elements.PriceLabel.CurrencySymbolProperty, "CurrencySymbol");
            amountLabel.Style = (global::Xamarin.Forms.Style)FindResource("LabelSecondaryBold");
            amountLabel.SetBinding(global::Alvevo.Arclight.Base.UI.Elements.PriceLabel.TaxExclusivePriceProperty, "OutstandingAmount");
            rootGrid.Children.Add(amountLabel);

            var removeLabel = new global::Xamarin.Forms.Label();
            removeLabel.AutomationId = "btnRemovePayment";
            global::Xamarin.Forms.Grid.SetColumn(removeLabel, 3);
            removeLabel.FontSize = 16d;
            removeLabel.Style = (global::Xamarin.Forms.Style)FindResource("IconFontArclight");
            // Combined with the IconFontArclight style, this code point draws the remove icon from
            // that icon font.
            removeLabel.Text = "\uE85D";
            removeLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Start;
            var removeTap = new global::Xamarin.Forms.TapGestureRecognizer();
            // The handler is attached directly to this row's label, so each row built by this
            // method gets its own recognizer.
            removeTap.Tapped += new global::System.EventHandler(RemovePaymentMethod_Tapped);
            removeLabel.GestureRecognizers.Add(removeTap);
            rootGrid.Children.Add(removeLabel);

            var detailsLayout = new global::Xamarin.Forms.StackLayout();
            detailsLayout.AutomationId = "textPaymentDetails";
            global::Xamarin.Forms.Grid.SetRow(detailsLayout, 1);
            global::Xamarin.Forms.Grid.SetColumn(detailsLayout, 1);
            detailsLayout.Spacing = 0d;

            var documentDetailsLabel = new global::Xamarin.Forms.Label();
            documentDetailsLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
            // Each detail label is hidden by its own flag, so the details stack can show both
            // lines, one of them or neither.
            documentDetailsLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "HasDisplayDocumentDetails");
            documentDetailsLabel.Style = (global::Xamarin.Forms.Style)FindResource("LabelSecondary");
            documentDetailsLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "DisplayDocumentDetails");
            documentDetailsLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
            detailsLayout.Children.Add(documentDetailsLabel);

            var valueDateLabel = new global::Xamarin.Forms.Label();
            valueDateLabel.AutomationId = "textPaymentDate";
            valueDateLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.StartAndExpand;
            valueDateLabel.SetBinding(global::Xamarin.Forms.VisualElement.IsVisibleProperty, "HasValueDate");
            valueDateLabel.Style = (global::Xamarin.Forms.Style)FindResource("LabelSecondary");
            valueDateLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "ValueDate");
            valueDateLabel.VerticalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
            detailsLayout.Children.Add(valueDateLabel);

            rootGrid.Children.Add(detailsLayout);
            return rootGrid;
        }

        /// <summary>
        /// Returns the value from the nearest ancestor that defines the key, then falls back to the
        /// application resources, and returns null if none of them has it. A null result still
        /// passes the callers' casts. A value of the wrong type makes the cast throw.
        /// </summary>
        private object FindResource(string key)
        {
            // The search starts at this control, so keys defined on the control itself take
            // precedence over those of its parents.
            global::Xamarin.Forms.Element element = this;
            while (element != null)
            {
                // Parents that are not VisualElements are skipped, because only VisualElement
                // exposes a Resources dictionary.
                if (element is global::Xamarin.Forms.VisualElement visualElement
                    && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
                // If the control has no parent yet, the loop ends after checking the control
                // itself.
                element = element.Parent;
            }

            // The null check covers builds that happen before an Application instance exists.
            if (global::Xamarin.Forms.Application.Current != null
                && global::Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out var appValue))
            {
                return appValue;
            }

            return null;
        }
    }
}
