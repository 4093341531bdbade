/*
 * Builds, in code, the visual tree for one row of the history list. A padded two-column grid holds
 * date, identifier, document type, customer and phone labels on the left, and a status badge,
 * total and expiry date on the right, with a separator along the bottom. Each label's text comes
 * from a binding on the row's binding context, and data triggers from CreateStatusTrigger recolour
 * the status badge. Styles, colours and sizes are fetched by key through GetStaticResource, which
 * searches parentValues before the application resources, so that field must be set before
 * LoadDataTemplate runs.
 */
using Alvevo.Arclight.Base.UI.Views;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.History
{
    public partial class HistoryPageSegmentView : BaseSimpleContentView
    {
        private sealed partial class HistoryItemTemplateLoader
        {
            /// <summary>
            /// Resource owners that GetStaticResource searches in array order; it must be non-null
            /// before any lookup, or the foreach throws a NullReferenceException.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Returns a new tree on each call, so every row gets its own controls; a missing
            /// resource key stops creation with the exception from GetStaticResource.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid();
                // Gives the row root its own name scope, as a XAML template root receives.
                Xamarin.Forms.Internals.NameScope.SetNameScope(root, new Xamarin.Forms.Internals.NameScope());

                // The Star column takes the remaining width for the detail labels; the Auto column
                // sizes to the widest of the status badge, total and expiry date.
                var content = new Grid
                {
                    RowSpacing = 1d,
                    Padding = new Thickness(16d, 16d, 16d, 16d),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var dateLabel = new Label();
                Grid.SetRow(dateLabel, 0);
                dateLabel.Style = (Style)GetStaticResource("LabelMain");
                dateLabel.SetBinding(Label.TextProperty, "DateText");
                content.Children.Add(dateLabel);

                var idLabel = new Label { IsVisible = true };
                Grid.SetRow(idLabel, 1);
                idLabel.Style = (Style)GetStaticResource("LabelSecondary");
                idLabel.SetBinding(Label.TextProperty, "IdText");
                content.Children.Add(idLabel);

                var documentTypeLabel = new Label();
                documentTypeLabel.SetBinding(Label.TextProperty, "DocumentTypeText");
                Grid.SetRow(documentTypeLabel, 2);
                documentTypeLabel.Style = (Style)GetStaticResource("LabelSecondary");
                content.Children.Add(documentTypeLabel);

                var customerLabel = new Label();
                // The customer line is visible only while the item's IsCustomerTextVisible is
                // true; the phone line below follows the same pattern with its own flag.
                customerLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCustomerTextVisible");
                Grid.SetRow(customerLabel, 3);
                customerLabel.Style = (Style)GetStaticResource("LabelSecondary");
                customerLabel.SetBinding(Label.TextProperty, "CustomerText");
                content.Children.Add(customerLabel);

                var customerPhoneLabel = new Label();
                Grid.SetRow(customerPhoneLabel, 4);
                customerPhoneLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCustomerPhoneVisible");
                customerPhoneLabel.Style = (Style)GetStaticResource("LabelSecondary");
                customerPhoneLabel.SetBinding(Label.TextProperty, "CustomerPhone");
                content.Children.Add(customerPhoneLabel);

                // The status badge sits in the top-right cell, aligned to that cell's end corner.
                var statusBorder = new SfBorder
                {
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(statusBorder, 0);
                Grid.SetColumn(statusBorder, 1);
                // White is set as the border's own background value, and the triggers below supply
                // status-specific colours.
                statusBorder.SetValue(SfBorder.BackgroundColorProperty, Color.White);
                statusBorder.Style = (Style)GetStaticResource("SFBorderCategory");
                // Each trigger sets both border and background colour when its flag matches. For
                // example, an expired item gets DangerColor and DangerBackgroundColor, while
                // complete and clawback items share the success colours.
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusPending", "CallaLorBlue", "LightBlue"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusComplete", "DarkSuccessColor", "BackgroundSuccessColor"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusClawback", "DarkSuccessColor", "BackgroundSuccessColor"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusRedeemed", "WarningColor", "WarningBackgroundColor"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusExpired", "DangerColor", "DangerBackgroundColor"));

                var statusLabel = new Label();
                statusLabel.Style = (Style)GetStaticResource("LabelSecondary");
                statusLabel.SetBinding(Label.TextProperty, "Status");
                statusBorder.Content = statusLabel;
                content.Children.Add(statusBorder);

                var totalLabel = new Label { IsVisible = true };
                Grid.SetRow(totalLabel, 1);
                Grid.SetColumn(totalLabel, 1);
                totalLabel.Style = (Style)GetStaticResource("LabelMainBold");
                totalLabel.HorizontalOptions = LayoutOptions.End;
                totalLabel.VerticalOptions = LayoutOptions.End;

                // The total is drawn through a single span so it carries its own style and medium
                // font size; the double cast throws if FontSizeMedium is not a double.
                var totalSpan = new Span
                {
                    Style = (Style)GetStaticResource("LabelMain"),
                    FontSize = (double)GetStaticResource("FontSizeMedium")
                };
                totalSpan.SetBinding(Span.TextProperty, "TotalText");
                var totalText = new FormattedString();
                totalText.Spans.Add(totalSpan);
                totalLabel.FormattedText = totalText;
                content.Children.Add(totalLabel);

                var expiredDateLabel = new Label();
                // The expiry date is shown only while IsExpiredDateVisible is true, right-aligned
                // under the total.
                expiredDateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsExpiredDateVisible");
                Grid.SetRow(expiredDateLabel, 2);
                Grid.SetColumn(expiredDateLabel, 1);
                expiredDateLabel.HorizontalOptions = LayoutOptions.End;
                expiredDateLabel.Style = (Style)GetStaticResource("LabelSecondary");
                expiredDateLabel.SetBinding(Label.TextProperty, "ExpiredDateText");
                expiredDateLabel.VerticalOptions = LayoutOptions.End;
                content.Children.Add(expiredDateLabel);

                root.Children.Add(content);

                // Root has no row or column definitions, so the separator shares the content's
                // cell. End alignment pins it to the bottom edge, and its 16 horizontal margin
                // matches the content padding.
                var separator = new BoxView { Margin = new Thickness(16d, 0d) };
                separator.Style = (Style)GetStaticResource("Separator");
                separator.VerticalOptions = LayoutOptions.End;
                root.Children.Add(separator);

                return root;
            }

            private static DataTrigger CreateStatusTrigger(string path, string borderColorKey, string backgroundColorKey)
            {
                // The trigger applies to the SfBorder it is attached to and compares the value
                // bound at path with Value.
                var trigger = new DataTrigger(typeof(SfBorder))
                {
                    Binding = new Binding(path),
                    Value = "true"
                };
                // DynamicResource resolves the colour by key when applied and follows later
                // changes to that resource, instead of fixing a colour now.
                trigger.Setters.Add(new Setter
                {
                    Property = SfBorder.BorderColorProperty,
                    Value = new Xamarin.Forms.Internals.DynamicResource(borderColorKey)
                });
                trigger.Setters.Add(new Setter
                {
                    Property = SfBorder.BackgroundColorProperty,
                    Value = new Xamarin.Forms.Internals.DynamicResource(backgroundColorKey)
                });
                return trigger;
            }

            private object GetStaticResource(string key)
            {
                // The first match wins, so an earlier parent's entry shadows the same key in later
                // parents and in the application.
                foreach (var parent in parentValues)
                {
                    // Entries that are not VisualElements, or have no resource dictionary, are
                    // skipped.
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                // Throws rather than returning null, so a missing key fails when the row is built,
                // not later as a blank or unstyled row.
                throw new XamlParseException($"StaticResource not found for key {key}", new XmlLineInfo());
            }
        }
    }
}
