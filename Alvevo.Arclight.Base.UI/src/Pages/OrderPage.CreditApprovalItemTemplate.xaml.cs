/*
 * Builds, in code, the visual tree for one credit-approval invoice row on the order page. The row
 * has a header with the invoice date, the invoice number and a colored payment-status dot with its
 * text. Below that is a detail row with a translated due-date tag, the due date and the invoice
 * total followed by a font glyph, and the row ends with a separator. LoadDataTemplate creates new
 * controls on every call and binds them by property name, so one template serves every item once
 * each row's BindingContext is set. Styles, converters and font names come from FindResource,
 * which searches the parentValues elements first and then the application resources.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPage : BaseContentPage<OrderViewModel>
    {
        private sealed partial class CreditApprovalItemTemplate
        {
            /// <summary>
            /// Each call returns a separate StackLayout whose bindings have no source until a
            /// BindingContext arrives. When a resource key is not found, FindResource returns null,
            /// and the casts below pass that null through to Style, the converter or FontFamily
            /// rather than throwing.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Spacing = 2
                };

                var headerGrid = new Grid();
                // The string format gives each row its own automation id whenever invoice numbers
                // differ; for example, number 1001 becomes "invoiceDetails1001".
                headerGrid.SetBinding(Element.AutomationIdProperty, new Binding("InvoiceDocumentNumber", stringFormat: "invoiceDetails{0}"));
                // The converter parses the same syntax XAML uses: column 0 ("*") takes the
                // remaining width for the invoice info, and column 1 ("auto") sizes to the status
                // content.
                headerGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, auto"));
                headerGrid.VerticalOptions = LayoutOptions.Center;
                headerGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto"));

                var invoiceGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };

                // With wrapping on, the invoice number moves below the date when the row is too
                // narrow to fit both on one line.
                var invoiceFlex = new FlexLayout
                {
                    JustifyContent = FlexJustify.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Wrap = FlexWrap.Wrap
                };

                // The right padding of 4 keeps the date apart from the number beside it, and tail
                // truncation cuts long dates at the end.
                var invoiceDateLabel = new Label
                {
                    AutomationId = "textCreditApprovalInvoiceDate",
                    Padding = new Thickness(0, 0, 4, 0),
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)FindResource("LabelMain")
                };
                invoiceDateLabel.SetBinding(Label.TextProperty, new Binding("InvoiceDocumentDate", BindingMode.OneWay, (IValueConverter)FindResource("DateConverter")));
                invoiceDateLabel.VerticalTextAlignment = TextAlignment.Center;
                invoiceFlex.Children.Add(invoiceDateLabel);

                var invoiceIdLabel = new Label
                {
                    AutomationId = "textCreditApprovalInvoiceId",
                    Style = (Style)FindResource("LabelSecondary")
                };
                invoiceIdLabel.SetBinding(Label.TextProperty, new Binding("InvoiceDocumentNumber", BindingMode.OneWay));
                invoiceIdLabel.VerticalTextAlignment = TextAlignment.Center;
                invoiceFlex.Children.Add(invoiceIdLabel);

                invoiceGrid.Children.Add(invoiceFlex);
                headerGrid.Children.Add(invoiceGrid);

                var statusLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 6,
                    VerticalOptions = LayoutOptions.Center
                };
                // The status goes in the auto-sized column 1. invoiceGrid has no column set, so it
                // stays in column 0.
                Grid.SetColumn(statusLayout, 1);

                // A 6 by 6 frame with corner radius 3 draws as a circle. SuccessColor is applied
                // as a dynamic resource, so a theme change updates the dot, and it remains the
                // color whenever neither trigger below matches.
                var statusDot = new Frame { Padding = new Thickness(0) };
                statusDot.SetDynamicResource(VisualElement.BackgroundColorProperty, "SuccessColor");
                statusDot.CornerRadius = 3;
                statusDot.HasShadow = false;
                statusDot.HeightRequest = 6;
                statusDot.HorizontalOptions = LayoutOptions.Center;
                statusDot.VerticalOptions = LayoutOptions.Center;
                statusDot.WidthRequest = 6;

                // When the bound IsPaidColor value matches "OverdueOrLatePayment", the dot
                // switches to DangerColor. The color reverts when the value changes again.
                var overdueTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsPaidColor", BindingMode.OneWay),
                    Value = "OverdueOrLatePayment"
                };
                overdueTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("DangerColor") });
                statusDot.Triggers.Add(overdueTrigger);

                // This trigger covers "Outstanding" with Gray. Both triggers set the same property
                // but match different values, so at most one is active at a time.
                var outstandingTrigger = new DataTrigger(typeof(Frame))
                {
                    Binding = new Binding("IsPaidColor", BindingMode.OneWay),
                    Value = "Outstanding"
                };
                outstandingTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("Gray") });
                statusDot.Triggers.Add(outstandingTrigger);

                statusLayout.Children.Add(statusDot);

                var statusLabel = new Label
                {
                    AutomationId = "textCreditApprovalInvoiceStatus",
                    FontSize = 10,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = (Style)FindResource("LabelSecondary")
                };
                // The status text is small (size 10) and truncated, so it stays within the auto
                // column instead of squeezing the invoice info.
                statusLabel.SetBinding(Label.TextProperty, new Binding("PaymentTimelinessStatus", BindingMode.OneWay));
                statusLabel.HorizontalOptions = LayoutOptions.Center;
                statusLabel.VerticalOptions = LayoutOptions.Start;
                statusLabel.VerticalTextAlignment = TextAlignment.End;
                statusLayout.Children.Add(statusLabel);

                headerGrid.Children.Add(statusLayout);
                root.Children.Add(headerGrid);

                var detailGrid = new Grid();
                // This grid repeats the header's star-then-auto column layout, so the total sits
                // at the right edge, in line with the status.
                detailGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto"));
                detailGrid.RowSpacing = 0;
                detailGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto"));

                var dueDateLayout = new StackLayout
                {
                    Margin = new Thickness(0),
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 2,
                    VerticalOptions = LayoutOptions.Center
                };

                // The tag border uses a uniform corner radius of 2 and 4 units of horizontal
                // padding around its label.
                var dueDateBorder = new SfBorder { Style = (Style)FindResource("SFBorderImage") };
                dueDateBorder.HorizontalOptions = LayoutOptions.End;
                dueDateBorder.VerticalOptions = LayoutOptions.Center;
                dueDateBorder.SetValue(SfBorder.CornerRadiusProperty, new Thickness(2));
                dueDateBorder.Padding = new Thickness(4, 0);

                var dueDateTagLabel = new Label
                {
                    Style = (Style)FindResource("LabelSecondary"),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 10,
                    Opacity = 0.5
                };
                // The translation is resolved once, with a null service provider, and assigned as
                // plain text. The label therefore keeps this value for the life of the row rather
                // than tracking a binding.
                dueDateTagLabel.Text = (string)new TranslateExtension { Text = "Duedate" }.ProvideValue(null);
                dueDateBorder.Content = dueDateTagLabel;
                dueDateLayout.Children.Add(dueDateBorder);

                var dueDateLabel = new Label
                {
                    AutomationId = "textCreditApprovalInvoiceDueDate",
                    VerticalOptions = LayoutOptions.Center,
                    Style = (Style)FindResource("LabelSecondary")
                };
                dueDateLabel.SetBinding(Label.TextProperty, new Binding("InvoiceDueDate", BindingMode.OneWay, (IValueConverter)FindResource("DateConverter")));
                dueDateLayout.Children.Add(dueDateLabel);

                detailGrid.Children.Add(dueDateLayout);

                var totalLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center
                };
                // The total is placed in the auto-sized column 1, while the due-date layout stays
                // in column 0 and expands into the rest of the width.
                Grid.SetColumn(totalLayout, 1);

                var totalLabel = new Label
                {
                    Style = (Style)FindResource("LabelPrice"),
                    VerticalTextAlignment = TextAlignment.Center
                };
                totalLabel.SetBinding(Label.TextProperty, new Binding("InvoiceTotalText", BindingMode.OneWay));
                totalLayout.Children.Add(totalLabel);

                // The glyph is drawn with the FontArclight font and the same LabelPrice style as
                // the total, so the two match in look and alignment.
                var totalIconLabel = new Label
                {
                    FontFamily = (string)FindResource("FontArclight"),
                    FontSize = 14,
                    Style = (Style)FindResource("LabelPrice"),
                    Text = "\uE85C",
                    VerticalTextAlignment = TextAlignment.Center
                };
                totalLayout.Children.Add(totalIconLabel);

                detailGrid.Children.Add(totalLayout);
                root.Children.Add(detailGrid);

                // The top margin of 8 separates the detail row from the line that divides this
                // item from the next.
                var separator = new BoxView
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    Style = (Style)FindResource("Separator")
                };
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Resolves a resource key by searching parent elements first and then the application
            /// dictionary. It returns null if nothing holds the key.
            /// </summary>
            object FindResource(string key)
            {
                // When parentValues is null, the search goes straight to the application
                // resources.
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // Entries are checked in collection order and the first element whose own
                        // Resources holds the key wins. Entries that are not VisualElements are
                        // skipped.
                        if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                object appValue = null;
                // The null-conditional operators let the lookup run even when there is no current
                // application or no dictionary; in that case appValue stays null and is returned
                // as null.
                Application.Current?.Resources?.TryGetValue(key, out appValue);
                return appValue;
            }
        }
    }
}
