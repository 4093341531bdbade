/*
 * Builds the order summary view in code: a totals card with subtotal, total, an optional separator
 * and a points-earned row, then an additional-information card with the item count, a tappable
 * preferred delivery date and the checkout add-ons. Every changing value reaches the controls
 * through bindings by property name, so they take their data from whatever BindingContext they end
 * up with. LoadDataTemplate does all the building and calls Bind, Translate and FindResource for
 * each element it creates. Styles and colours are looked up once, while the tree is built, first
 * through parentValues and then in the application's resources, so parentValues has to be set
 * before LoadDataTemplate runs to have any effect.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
    {
        private sealed partial class OrderSummaryTemplate
        {
            // The ancestors (nearest first) whose resources FindResource looks in before the application's.
            internal object[] parentValues = new object[0];

            /// <summary>
            /// Returns a new StackLayout tree on each call with nothing cached, so every call gives
            /// separate controls with their own bindings.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The delivery date frame is built before the main tree because it needs a
                // SetDynamicResource call after construction, which an object initializer can't
                // make. Its tap command binding is OneTime, so the command is read when the
                // BindingContext is applied and later changes to that property don't reach the
                // recognizer. The date label uses "{0:dd MMM yyyy}": a two-digit day, an
                // abbreviated month name that depends on the current culture, and a four-digit
                // year.
                var deliveryDateFrame = new Frame
                {
                    Padding = new Thickness(8),
                    CornerRadius = 20,
                    HasShadow = false,
                    GestureRecognizers =
                    {
                        Bind(new TapGestureRecognizer(), TapGestureRecognizer.CommandProperty,
                            new Binding("SelectPreferredDeliveryOrPickupDateCommand", mode: BindingMode.OneTime))
                    },
                    Content = new StackLayout
                    {
                        Padding = new Thickness(8, 0),
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            Bind(new Label
                            {
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Style = (Style)FindResource("LabelSecondary")
                            }, Label.TextProperty, new Binding("PreferredDeliveryDate") {StringFormat = "{0:dd MMM yyyy}"}),
                            new Label {Style = (Style)FindResource("IconFontArclight"), Text = "\uE869"}
                        }
                    }
                };
                // Unlike the styles fetched through FindResource, which are fixed at build time,
                // this border colour is a dynamic resource and keeps following later changes to
                // "InputFieldBorderColor" in the resources the frame can reach.
                deliveryDateFrame.SetDynamicResource(Frame.BorderColorProperty, "InputFieldBorderColor");

                // The add-ons control is set up apart from the tree because it takes three
                // bindings, which the single-binding Bind helper can't apply in one call.
                var checkoutAddons = new BoCheckoutAddonsControl
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The control gets its attachment command and its add-on list from the view model
                // and stays hidden while HasCheckoutAddOns is false.
                checkoutAddons.SetBinding(BoCheckoutAddonsControl.AddAttachmentCommandProperty, new Binding("ShowFilePickerCommand"));
                checkoutAddons.SetBinding(BoCheckoutAddonsControl.CheckoutAddonsProperty, new Binding("CheckoutAddOns"));
                checkoutAddons.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasCheckoutAddOns"));

                // The root holds two cards stacked vertically; the first shows amounts and points
                // and the second shows order details.
                return new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Children =
                    {
                        new StackLayout
                        {
                            // When a key isn't found, FindResource returns null and casting null
                            // to Style gives null, so the element keeps its default look and no
                            // exception is thrown.
                            Style = (Style)FindResource("StackLayoutOrderCard"),
                            Children =
                            {
                                Bind(new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label {HorizontalOptions = LayoutOptions.StartAndExpand, Style = (Style)FindResource("LabelSecondary"), Text = Translate("Subtotal")},
                                        Bind(new Label
                                        {
                                            AutomationId = "textSubTotalPoints",
                                            HorizontalOptions = LayoutOptions.End,
                                            Style = (Style)FindResource("LabelSecondary")
                                        }, Label.TextProperty, new Binding("SubtotalText"))
                                    }
                                }, VisualElement.IsVisibleProperty, new Binding("HasSubtotal")),
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label {HorizontalOptions = LayoutOptions.StartAndExpand, Style = (Style)FindResource("LabelMain"), Text = Translate("Total")},
                                        Bind(new Label
                                        {
                                            AutomationId = "textTotalPrice",
                                            FontSize = 14,
                                            HorizontalOptions = LayoutOptions.End,
                                            Style = (Style)FindResource("LabelMain")
                                        }, Label.TextProperty, new Binding("TotalAfterDiscountText"))
                                    }
                                },
                                Bind(new BoxView
                                {
                                    Margin = new Thickness(16, 0),
                                    Style = (Style)FindResource("Separator"),
                                    VerticalOptions = LayoutOptions.End
                                }, VisualElement.IsVisibleProperty, new Binding("IsEarnedRewardsAvailable")),
                                new StackLayout
                                {
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label
                                        {
                                            // Color is a struct, so unlike the Style casts this
                                            // cast needs "WarningColor" to be found, because
                                            // unboxing a null result throws
                                            // NullReferenceException.
                                            FontSize = 12,
                                            Style = (Style)FindResource("IconFontArclight"),
                                            Text = "\uE804",
                                            TextColor = (Color)FindResource("WarningColor"),
                                            VerticalTextAlignment = TextAlignment.Center
                                        },
                                        new Label
                                        {
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            Style = (Style)FindResource("LabelSecondary"),
                                            Text = Translate("TotalPointsEarned"),
                                            Triggers =
                                            {
                                                new DataTrigger(typeof(Label))
                                                {
                                                    // While IsDirectB2C matches "True", the setter
                                                    // replaces the "TotalPointsEarned" text with the
                                                    // "Points" text, and when the trigger stops
                                                    // matching, the label returns to its original text.
                                                    Binding = new Binding("IsDirectB2C"),
                                                    Value = "True",
                                                    Setters =
                                                    {
                                                        new Setter {Property = Label.TextProperty, Value = Translate("Points")}
                                                    }
                                                }
                                            }
                                        },
                                        new Label
                                        {
                                            AutomationId = "textTotalPointsEarned",
                                            HorizontalOptions = LayoutOptions.EndAndExpand,
                                            Style = (Style)FindResource("LabelSecondary"),
                                            FormattedText = new FormattedString
                                            {
                                                Spans =
                                                {
                                                    Bind(new Span(), Span.TextProperty, new Binding("TotalText")),
                                                    new Span {Text = " "},
                                                    new Span {Text = Translate("Points")}
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Style = (Style)FindResource("StackLayoutOrderCard"),
                            Children =
                            {
                                new StackLayout
                                {
                                    // Title row of the second card: an icon glyph followed by the
                                    // translated heading.
                                    Style = (Style)FindResource("StackLayoutOrderCardTitle"),
                                    Children =
                                    {
                                        new Label
                                        {
                                            // The right padding of 8 keeps the icon glyph apart
                                            // from the heading label next to it.
                                            Padding = new Thickness(0, 0, 8, 0),
                                            FontSize = 20,
                                            Style = (Style)FindResource("IconFontArclight"),
                                            Text = "\uE885"
                                        },
                                        new Label
                                        {
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            Style = (Style)FindResource("LabelMain"),
                                            Text = Translate("AdditionalInformation"),
                                            VerticalTextAlignment = TextAlignment.Center
                                        }
                                    }
                                },
                                new BoxView { Style = (Style)FindResource("Separator") },
                                new StackLayout
                                {
                                    Margin = new Thickness(0, 5, 0, 0),
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    Orientation = StackOrientation.Horizontal,
                                    Children =
                                    {
                                        new Label
                                        {
                                            // As in the other label and value rows, StartAndExpand
                                            // on the caption takes up the spare width, which
                                            // pushes the bound value to the right edge.
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            Style = (Style)FindResource("LabelSecondary"),
                                            Text = Translate("TotalNumberOfItems")
                                        },
                                        Bind(new Label
                                        {
                                            AutomationId = "textTotalNumberItems",
                                            HorizontalOptions = LayoutOptions.End,
                                            Style = (Style)FindResource("LabelSecondary")
                                        }, Label.TextProperty, new Binding("ItemCount"))
                                    }
                                },
                                Bind(new StackLayout
                                {
                                    Padding = new Thickness(0, 5),
                                    Orientation = StackOrientation.Vertical,
                                    Children =
                                    {
                                        new Label
                                        {
                                            // The caption and the date frame built earlier sit in
                                            // a vertical block whose visibility is bound to
                                            // DeliveryDateVisibility, so both hide together.
                                            HorizontalOptions = LayoutOptions.StartAndExpand,
                                            Style = (Style)FindResource("LabelSecondary"),
                                            Text = Translate("PreferredDeliveryDate")
                                        },
                                        deliveryDateFrame
                                    }
                                }, VisualElement.IsVisibleProperty, new Binding("DeliveryDateVisibility")),
                                checkoutAddons
                            }
                        }
                    }
                };
            }

            /// <summary>
            /// Applies one binding and returns the same object, so a bound element can be created
            /// inline inside a collection initializer. The generic T keeps the concrete type, which
            /// lets a bound Span go straight into Spans.
            /// </summary>
            private static T Bind<T>(T target, BindableProperty property, BindingBase binding) where T : BindableObject
            {
                target.SetBinding(property, binding);
                return target;
            }

            private static string Translate(string key)
            {
                // Runs the XAML translate extension from code with no service provider. The key is
                // resolved once into a plain string, so the text doesn't change later unless the
                // tree is built again.
                return (string)new TranslateExtension { Text = key }.ProvideValue(null);
            }

            /// <summary>
            /// Walks parentValues in order and returns the value from the first VisualElement or
            /// Application whose own Resources contains the key. For example, if both a page in
            /// parentValues and the application define "Separator", the page's value wins. Entries
            /// of any other type, and owners whose Resources is null, are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var elementValue))
                        return elementValue;
                    if (parent is Application application && application.Resources != null && application.Resources.TryGetValue(key, out var applicationValue))
                        return applicationValue;
                }

                // The fallback gives null when Application.Current or its Resources is null, or
                // when the key isn't there. Callers treat that null as "no resource", which only
                // works for reference types such as Style.
                var resources = Application.Current?.Resources;
                return resources != null && resources.TryGetValue(key, out var value) ? value : null;
            }
        }
    }
}
