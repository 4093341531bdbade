/*
 * Builds the row template for a list of scanned batch numbers, where each row shows a batch number
 * on the left and its count plus the product unit on the right. Swiping a row reveals a delete
 * area, and tapping it runs the page view model's delete command with that row's item. Per-row
 * values bind to the row item, while the command and the unit bind to the nearest ancestor whose
 * binding context is a NewBatchViewModel. Styles and colours are fetched from
 * Application.Current.Resources by key when each row is built, so every key used here must exist
 * or the lookup throws.
 */
using System;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Syncfusion.ListView.XForms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class NewBatchPage : BaseContentPage<NewBatchViewModel>
    {
        /// <summary>
        /// The factory lambda runs once for each realized row, so each row gets its own recognizer,
        /// spans and labels, since a view can belong to only one parent.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var deleteTap = new TapGestureRecognizer();
                // The command lives on the page view model, not on the row item, so the binding
                // climbs to the ancestor whose BindingContext is a NewBatchViewModel; a plain path
                // would search the row item instead.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(path: "DeleteScannedBatchNumberCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewBatchViewModel))));
                // Path "." passes the whole bound row item as the parameter, so the command
                // receives the object to remove.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", mode: BindingMode.OneWay));

                var batchNumberLabel = new Label
                {
                    AutomationId = "textBatchNumber",
                    Style = (Style)Application.Current.Resources["LabelMainBold"],
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                };
                // BatchNumber here and Count below resolve against the row item itself.
                batchNumberLabel.SetBinding(Label.TextProperty, new Binding("BatchNumber"));

                var countSpan = new Span();
                countSpan.SetBinding(Span.TextProperty, new Binding("Count"));

                var uomSpan = new Span();
                // The unit is shared by all rows, so it is read from the page view model; nameof
                // keeps the path in step if the property is renamed.
                uomSpan.SetBinding(Span.TextProperty, new Binding(path: nameof(NewBatchViewModel.ProductUom), source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewBatchViewModel))));

                return new SwipeView
                {
                    RightItems = new SwipeItems()
                    {
                        new SwipeItemView()
                        {
                            Content = new StackLayout
                            {
                                BackgroundColor = (Color)Application.Current.Resources["DangerColor"],
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Children =
                                {
                                    new Label
                                    {
                                        // The recognizer sits on this label, and the label fills
                                        // the swipe item vertically with a width of 100, so that
                                        // area is what responds to a tap.
                                        Style = (Style)Application.Current.Resources["IconFontArclight"],
                                        Text = "\uE863",
                                        TextColor = Color.White,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        VerticalTextAlignment = TextAlignment.Center,
                                        WidthRequest = 100,
                                        GestureRecognizers = {
                                            deleteTap,
                                        },
                                    },
                                }
                            }
                        }
                    },
                    Content = new StackLayout
                    {
                        BackgroundColor = Color.White,
                        Spacing = 0,
                        Children =
                        {
                            new StackLayout()
                            {
                                // The batch number label expands to take the spare width, pushing
                                // the quantity label to the end; with Count 3 and unit "kg" it
                                // reads "3 kg" through the literal space span between them.
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                Padding = 16,
                                Children =
                                {
                                    batchNumberLabel,
                                    new Label()
                                    {
                                        AutomationId = "textBatchQuantity",
                                        HorizontalOptions = LayoutOptions.End,
                                        Style = (Style)Application.Current.Resources["LabelSecondary"],
                                        FormattedText = new FormattedString(){
                                            Spans = {
                                                countSpan,

                                                new Span()
                                                {
                                                    Text = " "
                                                 },

                                                uomSpan
                                            }
                                        },
                                    }
                                }
                            },
                            new BoxView() {
                                Style = (Style)Application.Current.Resources["Separator"],
                                Margin = new Thickness (16, 0)
                            },
                        }
                    }
                };
            });
        }
    }
}
