/*
 * Builds in code the visual tree for one row of a reward points history list. The row is a
 * tappable grid: its left column shows an order id and a transaction date, and its right column
 * stacks a status badge, points text and an expiry date, with a separator along the bottom. Labels
 * bind to properties of the row's binding context, and DataTriggers restyle elements from boolean
 * flags on that context. Styles, colours and font sizes come from Application.Current.Resources,
 * so every key used here must exist there before a row is built.
 */
using Alvevo.Callalor.Base.Core.ViewModels;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Callalor.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardPointsHistoryPage : BaseContentPage<RewardPointsHistoryViewModel>
    {
        private sealed partial class RewardPointsItemTemplate
        {
            /// <summary>
            /// Builds a new element tree on each call, so every row gets its own labels and
            /// triggers, all bound to that row's binding context.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var root = new Grid();

                var tapGesture = new TapGestureRecognizer();
                // OneTime reads SelectItemCommand once, when the binding context is set, and
                // ignores later changes to it. The "." path passes the whole row item as the
                // command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectItemCommand", BindingMode.OneTime));
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                root.GestureRecognizers.Add(tapGesture);

                // The star column takes the remaining width for the left-hand text. The auto
                // column is sized to fit the right-hand elements, and the three auto rows fit
                // their content.
                var content = new Grid
                {
                    Padding = new Thickness(16, 8, 16, 8),
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                    },
                    RowSpacing = 0,
                };

                var orderIdLabel = new Label();
                Grid.SetRow(orderIdLabel, 1);
                orderIdLabel.SetBinding(VisualElement.IsVisibleProperty, "IsOrderIdLabelVisible");
                orderIdLabel.Style = GetResource<Style>("LabelSecondary");
                // The format prefixes the bound value, so an OrderId of 1234 displays as "#1234".
                orderIdLabel.SetBinding(Label.TextProperty, "OrderId", stringFormat: "#{0}");
                // Normally the order id sits in row 1 and the date in row 2. While IsDirectB2C is
                // true, the triggers move them to rows 0 and 1, closing the gap left at the top.
                orderIdLabel.Triggers.Add(CreateDirectB2CRowTrigger(0));
                content.Children.Add(orderIdLabel);

                var transactionDateLabel = new Label();
                Grid.SetRow(transactionDateLabel, 2);
                transactionDateLabel.Style = GetResource<Style>("LabelSecondary");
                transactionDateLabel.SetBinding(Label.TextProperty, "OrderRewardPointsTransactionDate");
                transactionDateLabel.Triggers.Add(CreateDirectB2CRowTrigger(1));
                content.Children.Add(transactionDateLabel);

                var pointsLabel = new Label { IsVisible = false };
                Grid.SetRow(pointsLabel, 0);
                // Spans all three rows of the right column and is centred within them.
                Grid.SetRowSpan(pointsLabel, 3);
                Grid.SetColumn(pointsLabel, 1);
                pointsLabel.FontSize = GetResource<double>("FontSizeMedium");
                pointsLabel.HorizontalOptions = LayoutOptions.Center;
                pointsLabel.Style = GetResource<Style>("LabelMain");
                pointsLabel.SetBinding(Label.TextProperty, "RewardPointsString");
                pointsLabel.TextColor = GetResource<Color>("DarkSuccessColor");
                pointsLabel.VerticalOptions = LayoutOptions.Center;
                // While IsRewardPointsNegative is true, the text turns DangerColor. When the flag
                // becomes false, the trigger's setter is removed and the DarkSuccessColor set
                // directly above applies again.
                var negativeTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsRewardPointsNegative"),
                    Value = true,
                };
                negativeTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetResource<Color>("DangerColor") });
                pointsLabel.Triggers.Add(negativeTrigger);
                content.Children.Add(pointsLabel);

                var statusBorder = new SfBorder();
                Grid.SetRow(statusBorder, 0);
                Grid.SetColumn(statusBorder, 1);
                statusBorder.IsVisible = true;
                statusBorder.HorizontalOptions = LayoutOptions.End;
                statusBorder.VerticalOptions = LayoutOptions.End;
                statusBorder.Style = GetResource<Style>("SFBorderCategory");
                // Each trigger sets both the border and background colours from one status flag.
                // Complete and Clawback share the same success colours.
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusPending", "CallaLorBlue", "LightBlue"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusComplete", "DarkSuccessColor", "BackgroundSuccessColor"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusClawback", "DarkSuccessColor", "BackgroundSuccessColor"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusRedeemed", "WarningColor", "WarningBackgroundColor"));
                statusBorder.Triggers.Add(CreateStatusTrigger("IsStatusExpired", "DangerColor", "DangerBackgroundColor"));

                var statusLabel = new Label { Style = GetResource<Style>("LabelSecondary") };
                statusLabel.SetBinding(Label.TextProperty, "OrderRewardPointsStatus");
                statusBorder.Content = statusLabel;
                content.Children.Add(statusBorder);

                // Sits in row 1 of the right column, under the status badge and aligned to its
                // right edge.
                var pointsTextLabel = new Label { IsVisible = true };
                Grid.SetRow(pointsTextLabel, 1);
                Grid.SetColumn(pointsTextLabel, 1);
                pointsTextLabel.Style = GetResource<Style>("LabelMain");
                pointsTextLabel.HorizontalOptions = LayoutOptions.End;
                pointsTextLabel.VerticalOptions = LayoutOptions.End;
                pointsTextLabel.FontSize = GetResource<double>("FontSizeMedium");
                pointsTextLabel.SetBinding(Label.TextProperty, "RewardPointsText");
                content.Children.Add(pointsTextLabel);

                var expiredDateLabel = new Label();
                // Shown only while the bound IsExpiredDateVisible flag is true. It shares row 2 of
                // the right column with nothing else.
                expiredDateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsExpiredDateVisible");
                Grid.SetRow(expiredDateLabel, 2);
                Grid.SetColumn(expiredDateLabel, 1);
                expiredDateLabel.HorizontalOptions = LayoutOptions.End;
                expiredDateLabel.Style = GetResource<Style>("LabelSecondary");
                expiredDateLabel.SetBinding(Label.TextProperty, "ExpiredDateText");
                expiredDateLabel.VerticalOptions = LayoutOptions.End;
                content.Children.Add(expiredDateLabel);

                // The root grid has no row or column definitions, so the content and the separator
                // share its single cell.
                root.Children.Add(content);

                // End alignment draws the separator over the bottom edge of the content. Its
                // 16-unit side margins match the content's horizontal padding.
                var separator = new BoxView
                {
                    Margin = new Thickness(16, 0),
                    Style = GetResource<Style>("Separator"),
                    VerticalOptions = LayoutOptions.End,
                };
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// While IsDirectB2C is true, the returned trigger sets the label's Grid.Row to the
            /// given row. When the flag turns false, the row reverts to the value set by
            /// Grid.SetRow.
            /// </summary>
            private static DataTrigger CreateDirectB2CRowTrigger(int row)
            {
                var trigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsDirectB2C"),
                    Value = true,
                };
                trigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = row });
                return trigger;
            }

            /// <summary>
            /// The setters hold DynamicResource values, so the colours are looked up by key when
            /// the trigger applies. Later changes to those resource entries carry through, unlike
            /// the colours read once through GetResource.
            /// </summary>
            private static DataTrigger CreateStatusTrigger(string path, string borderColorKey, string backgroundColorKey)
            {
                var trigger = new DataTrigger(typeof(SfBorder))
                {
                    Binding = new Binding(path),
                    Value = true,
                };
                trigger.Setters.Add(new Setter
                {
                    Property = SfBorder.BorderColorProperty,
                    Value = new Xamarin.Forms.Internals.DynamicResource(borderColorKey),
                });
                trigger.Setters.Add(new Setter
                {
                    Property = SfBorder.BackgroundColorProperty,
                    Value = new Xamarin.Forms.Internals.DynamicResource(backgroundColorKey),
                });
                return trigger;
            }

            /// <summary>
            /// Casts the stored value directly. A missing key makes the resource indexer throw, and
            /// a value of another type throws InvalidCastException, so a wrong key fails as soon as
            /// the template loads.
            /// </summary>
            private static T GetResource<T>(string key) => (T)Application.Current.Resources[key];
        }
    }
}
