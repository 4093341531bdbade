/*
 * Builds in code the view for one stamp program entry: a three-column grid holding a quantity
 * badge, a stack of details and an optional tile image, with a separator below it. Every changing
 * value comes from bindings to the binding context's properties, such as QuantityText,
 * IsFullyRedeemed, Code, Name, MinimumSpendText, CappedAtText, IsCappedAtVisible, HasTileImageUrl
 * and TileImageUrl, so the controls keep no state of their own. Each style is read from the page's
 * Resources dictionary while the tree is built, so those keys must resolve before LoadDataTemplate
 * runs. Fixed captions come from Translate.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StampProgramPage : BaseContentPage<StampProgramViewModel>
    {
        /// <summary>
        /// Turns a localization key into text by creating a TranslateExtension and calling
        /// ProvideValue directly, without a service provider, then casting the result to string.
        /// The text is assigned once as a plain value, so unlike a binding it does not follow later
        /// changes.
        /// </summary>
        static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Each call builds a fresh tree of controls and caches nothing, so trees from separate
        /// calls never share controls or binding contexts.
        /// </summary>
        View LoadDataTemplate()
        {
            var sfBorder = new SfBorder {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)this.Resources["SFBorderImage"]
            };
            // Places the quantity badge in the first grid column, which is fixed at 40 units wide.
            Grid.SetColumn(sfBorder, 0);
            var titleBase = new Label {
                Style = (Style)this.Resources["LabelSecondary"],
                Padding = new Thickness(10, 8),
                FontSize = 10
            };
            titleBase.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("QuantityText"));
            sfBorder.Content = titleBase;
            var redeemedBorder = new SfBorder {
                Style = (Style)this.Resources["SFBorderCategory"],
                BorderWidth = 0,
                Padding = new Thickness(6, 0)
            };
            // SetDynamicResource keeps the color linked to the "LightRed" resource, so replacing
            // that resource later recolors the badge. A direct indexer lookup would copy the value
            // only once.
            redeemedBorder.SetDynamicResource(SfBorder.BackgroundColorProperty, "LightRed");
            // The whole "fully redeemed" badge, label included, shows only while IsFullyRedeemed
            // is true.
            redeemedBorder.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("IsFullyRedeemed"));
            var redeemedLabel = new Label {
                Style = (Style)this.Resources["LabelSecondaryBold"],
                Text = Translate("FullyRedeemed"),
            };
            redeemedLabel.SetDynamicResource(Xamarin.Forms.Label.TextColorProperty, "DangerColor");
            redeemedBorder.Content = redeemedLabel;


            var LabelCode = new Label {
                Style = (Style)this.Resources["LabelSecondary"],
            };
            LabelCode.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("Code"));
            var LabelName = new Label
            {
                Style = (Style)this.Resources["LabelMain"],
            };
            Grid.SetRow(LabelName, 0);
            LabelName.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("Name"));

            var minSpendSeparator = new BoxView {
                Margin = new Thickness(0, 0, 6, 0),
                Style = (Style)this.Resources["VerticalSeparator"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 3
            };
            // The minimum-spend separator is drawn in PrimaryColor and follows changes to that
            // resource. The capped-at separator below uses WarningColor instead.
            minSpendSeparator.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "PrimaryColor");
            var minSpendValue = new Label {
                Margin = new Thickness(0, 0, 1, 0),
                Style = (Style)this.Resources["LabelMain"]
            };
            minSpendValue.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("MinimumSpendText"));
            var minSpendLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 8, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    minSpendSeparator,
                    new StackLayout {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 0,
                        VerticalOptions = LayoutOptions.Center,
                        Children = {
                            new Label {
                                // A 10-point caption sits above the bound value, so each block
                                // reads as a heading followed by its amount.
                                Style = (Style)this.Resources["LabelSecondary"],
                                FontSize = 10,
                                Text = Translate("MinSpend")
                            },
                            new StackLayout {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                VerticalOptions = LayoutOptions.Center,
                                Children = {
                                    minSpendValue
                                }
                            }
                        }
                    }
                }
            };

            var cappedAtValue = new Label {
                Margin = new Thickness(0, 0, 1, 0),
                Style = (Style)this.Resources["LabelMain"]
            };
            cappedAtValue.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding("CappedAtText"));
            var cappedAtLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 0, 8, 0),
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                Children = {
                    new BoxView {
                        // WarningColor is read once from Application.Current.Resources, not the
                        // page's dictionary, and is not tracked afterwards. The indexer throws if
                        // the key is missing. A color set directly on the control overrides any
                        // BackgroundColor the VerticalSeparator style sets.
                        Margin = new Thickness(0, 0, 6, 0),
                        BackgroundColor = (Color)Application.Current.Resources["WarningColor"],
                        Style = (Style)this.Resources["VerticalSeparator"],
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = 3
                    },
                    new StackLayout {
                        Orientation = StackOrientation.Vertical,
                        Spacing = 0,
                        VerticalOptions = LayoutOptions.Center,
                        Children = {
                            new Label {
                                Style = (Style)this.Resources["LabelSecondary"],
                                FontSize = 10,
                                Text = Translate("CappedAt")
                            },
                            new StackLayout {
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 0,
                                VerticalOptions = LayoutOptions.Center,
                                Children = {
                                    cappedAtValue
                                }
                            }
                        }
                    }
                }
            };
            // Only the capped-at block can be hidden, through IsCappedAtVisible. The minimum-spend
            // block is always shown.
            cappedAtLayout.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("IsCappedAtVisible"));

            // Places the minimum-spend and capped-at blocks side by side under the name.
            var txtLeftOriginLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = {
                    minSpendLayout,
                    cappedAtLayout
                }
            };
            // The middle column reads from top to bottom: redeemed badge, code, name, then the
            // spend row. A hidden badge takes no space, so the code moves up.
            var detailLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children = {
                    redeemedBorder,
                    LabelCode,
                    LabelName,
                    txtLeftOriginLayout
                }
            };
            Grid.SetColumn(detailLayout, 1);

            var stampBorder = new SfBorder {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)this.Resources["SFBorderImage"]
            };
            // The image frame is hidden when HasTileImageUrl is false. Column 2 still reserves its
            // absolute 80 units either way.
            stampBorder.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Binding("HasTileImageUrl"));
            Grid.SetColumn(stampBorder, 2);
            // A requested width of 65 fits inside the 80-unit column. Local values override any
            // size setters in the FFImageSize style.
            var extImage = new CachedImage {
                WidthRequest = 65,
                Style = (Style)this.Resources["FFImageSize"]
            };
            extImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("TileImageUrl"));
            stampBorder.Content = extImage;
            // Both outer columns have fixed widths, and the star column takes whatever space
            // remains. For example, with a 360-unit parent and the default column spacing of 6,
            // the middle column gets 360 - 40 - 80 - 2×6 = 228. The margin adds 12 units above and
            // below only.
            var myGrid = new Grid {
                Margin = new Thickness(0, 12),
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition {
                        Width = 40
                    },
                    new ColumnDefinition {
                        Width = new GridLength (1, GridUnitType.Star),
                    },
                    new ColumnDefinition {
                        Width = 80
                    }
                },
                Children = {
                    sfBorder,
                    detailLayout,
                    stampBorder
                }
            };
            myGrid.SetBinding(Xamarin.Forms.Grid.RowProperty, new Binding("Row"));
            // The grid is wrapped in a StackLayout so that a Separator-styled line is drawn under
            // each entry.
            return new StackLayout {
                Children = {
                    myGrid,
                    new BoxView {
                        Style = (Style)this.Resources["Separator"],
                        Margin = new Thickness(0),
                    }
                }
            };
        }
    }
}
