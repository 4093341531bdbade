/*
 * Builds, in code rather than XAML, the content of a two-card row for the consumer home page: one
 * card for the customer's point total and one for the stamp programme. LoadDataTemplate assembles
 * the whole view tree, and three static helpers keep it an expression. FontSizeTrigger adds
 * font-size overrides keyed to boolean binding paths. Translate resolves localized text, and
 * Configure applies bindings and dynamic resources inline. All bindings resolve against the
 * binding context that the returned root Grid inherits, which is where the command and text
 * properties must be found.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Border;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ConsumerHomePage : BaseContentPage<ConsumerHomeViewModel>
    {
        /// <summary>
        /// Each call builds a new, independent view tree, and the return type of object matches the
        /// Func&lt;object&gt; shape a DataTemplate factory takes. The root grid has two star
        /// columns, so the two cards split the width equally, and one Auto row sized to the taller
        /// card. Each child is added with (view, column, row), so the point card lands in column 0
        /// and the stamp card in column 1.
        /// </summary>
        static object LoadDataTemplate() => new Grid
        {
            BackgroundColor = Color.White,
            Padding = new Thickness(16, 15),
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star }
            },
            RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } },
            Children =
            {
                {
                    new SfBorder
                    {
                        // Point card: tapping anywhere on it runs OpenPointHistoryPageCommand from
                        // the binding context. If that property is missing, the binding leaves the
                        // command null and the tap does nothing.
                        Padding = new Thickness(8, 12),
                        BackgroundColor = Color.FromHex("#EDE8F2"),
                        BorderWidth = 0,
                        CornerRadius = new Thickness(8),
                        GestureRecognizers =
                        {
                            Configure(new TapGestureRecognizer(), x => x.SetBinding(TapGestureRecognizer.CommandProperty, "OpenPointHistoryPageCommand"))
                        },
                        Content = new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = 35 }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                {
                                    new SfBorder
                                    {
                                        // Circular badge behind the icon: a corner radius of 50 is
                                        // larger than half of the badge's size, so the rounded
                                        // corners meet and form a circle. Its text colour is set
                                        // with SetDynamicResource, so it follows later changes to
                                        // the PrimaryColor resource, where an assigned value would
                                        // be fixed once.
                                        BorderColor = Color.Transparent,
                                        Padding = new Thickness(8),
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,
                                        BackgroundColor = Color.White,
                                        CornerRadius = new Thickness(50),
                                        Content = Configure(new Label
                                        {
                                            Text = "\uE804",
                                            FontFamily = (string)Application.Current.Resources["FontArclight"],
                                            FontSize = 18,
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            Triggers =
                                            {
                                                FontSizeTrigger("IsSmallDevice", 16)
                                            }
                                        }, x => x.SetDynamicResource(Label.TextColorProperty, "PrimaryColor"))
                                    }, 0, 0
                                },
                                {
                                    new StackLayout
                                    {
                                        // Caption above value with zero spacing. This sits in the
                                        // star column, so it takes whatever width the 35-wide icon
                                        // column and the Auto chevron column leave.
                                        Orientation = StackOrientation.Vertical,
                                        Spacing = 0,
                                        Children =
                                        {
                                            new Label
                                            {
                                                // The explicit FontSize overrides the font size from
                                                // the style. When a trigger's path is true, its
                                                // setter replaces that size, and the earlier value
                                                // comes back when the trigger stops matching.
                                                Style = (Style)Application.Current.Resources["LabelSecondary"],
                                                FontSize = 10,
                                                Text = Translate("TotalPoint"),
                                                Triggers =
                                                {
                                                    FontSizeTrigger("IsSmallDevice", 8),
                                                    FontSizeTrigger("IsIos", 10)
                                                }
                                            },
                                            Configure(new Label
                                            {
                                                Style = (Style)Application.Current.Resources["LabelMainBold"],
                                                FontSize = 14,
                                                Triggers =
                                                {
                                                    FontSizeTrigger("IsSmallDevice", 12),
                                                    FontSizeTrigger("IsIos", 12)
                                                }
                                            }, x => x.SetBinding(Label.TextProperty, "CurrentCustomerPointText"))
                                        }
                                    }, 1, 0
                                },
                                {
                                    new Label
                                    {
                                        // Trailing chevron-style glyph in the Auto column, sized
                                        // by the IconFontArclight style unless IsSmallDevice is
                                        // true, which sets it to 18.
                                        VerticalOptions = LayoutOptions.Center,
                                        Style = (Style)Application.Current.Resources["IconFontArclight"],
                                        Text = "\uE85C",
                                        Triggers =
                                        {
                                            FontSizeTrigger("IsSmallDevice", 18)
                                        }
                                    }, 2, 0
                                }
                            }
                        }
                    }, 0, 0
                },
                {
                    new SfBorder
                    {
                        // Stamp card, the same layout as the point card. The 12-unit left margin
                        // is the only gap between the two cards, because the root grid's columns
                        // have no spacing set here. Unlike the point card, both of its texts are
                        // fixed translations, and only the tap command, OpenStampListCommand, is
                        // bound.
                        Margin = new Thickness(12, 0, 0, 0),
                        Padding = new Thickness(8, 12),
                        BackgroundColor = Color.FromHex("#EDE8F2"),
                        BorderThickness = new Thickness(0),
                        BorderWidth = 0,
                        CornerRadius = new Thickness(8),
                        GestureRecognizers =
                        {
                            Configure(new TapGestureRecognizer(), x => x.SetBinding(TapGestureRecognizer.CommandProperty, "OpenStampListCommand"))
                        },
                        Content = new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = 35 }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                {
                                    new SfBorder
                                    {
                                        // Same circular badge as the point card, but with a
                                        // different glyph. Its colour also tracks PrimaryColor
                                        // dynamically.
                                        BorderColor = Color.Transparent,
                                        Padding = new Thickness(8),
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,
                                        BackgroundColor = Color.White,
                                        CornerRadius = new Thickness(50),
                                        Content = Configure(new Label
                                        {
                                            Text = "\uE812",
                                            FontFamily = (string)Application.Current.Resources["FontArclight"],
                                            FontSize = 18,
                                            VerticalOptions = LayoutOptions.Center,
                                            HorizontalOptions = LayoutOptions.Center,
                                            Triggers =
                                            {
                                                FontSizeTrigger("IsSmallDevice", 16)
                                            }
                                        }, x => x.SetDynamicResource(Label.TextColorProperty, "PrimaryColor"))
                                    }, 0, 0
                                },
                                {
                                    new StackLayout
                                    {
                                        // Text column for the stamp card. Neither label is bound,
                                        // so the text does not change with the binding context
                                        // after the template is built.
                                        Orientation = StackOrientation.Vertical,
                                        Spacing = 0,
                                        Children =
                                        {
                                            new Label
                                            {
                                                // Same size rules as the point card caption: 10 by
                                                // default, 8 when IsSmallDevice is true.
                                                Style = (Style)Application.Current.Resources["LabelSecondary"],
                                                FontSize = 10,
                                                Text = Translate("StampProgramSmall"),
                                                Triggers =
                                                {
                                                    FontSizeTrigger("IsSmallDevice", 8),
                                                    FontSizeTrigger("IsIos", 10)
                                                }
                                            },
                                            new Label
                                            {
                                                Style = (Style)Application.Current.Resources["LabelMainBold"],
                                                FontSize = 14,
                                                Text = Translate("EarnMore"),
                                                Triggers =
                                                {
                                                    FontSizeTrigger("IsSmallDevice", 12),
                                                    FontSizeTrigger("IsIos", 12)
                                                }
                                            }
                                        }
                                    }, 1, 0
                                },
                                {
                                    new Label
                                    {
                                        // Same trailing glyph and small-device size as the point
                                        // card, which keeps the two cards visually aligned.
                                        VerticalOptions = LayoutOptions.Center,
                                        Style = (Style)Application.Current.Resources["IconFontArclight"],
                                        Text = "\uE85C",
                                        Triggers =
                                        {
                                            FontSizeTrigger("IsSmallDevice", 18)
                                        }
                                    }, 2, 0
                                }
                            }
                        }
                    }, 1, 0
                }
            }
        };

        /// <summary>
        /// Creates a Label trigger that watches the binding path on the label's binding context.
        /// When the bound value matches True, it sets FontSize to the given size. A label can carry
        /// several of these, for example one for IsSmallDevice and one for IsIos. Each is created
        /// per call, so every label gets its own trigger instance.
        /// </summary>
        static DataTrigger FontSizeTrigger(string path, double fontSize) => new DataTrigger(typeof(Label))
        {
            Binding = new Binding(path),
            Value = "True",
            Setters =
            {
                new Setter { Property = Label.FontSizeProperty, Value = fontSize }
            }
        };

        /// <summary>
        /// Uses TranslateExtension from code by setting its Text key and calling ProvideValue
        /// directly with a null service provider. The result is cast to string, so a non-string
        /// result would throw. The lookup runs once, when the template is built, so the text is
        /// fixed from then on.
        /// </summary>
        static string Translate(string key) => (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

        /// <summary>
        /// Lets a void call such as SetBinding or SetDynamicResource run inside an object or
        /// collection initializer, which accepts only expressions. For example, Configure(new
        /// TapGestureRecognizer(), x =&gt; x.SetBinding(...)) yields the same recognizer after
        /// binding its command.
        /// </summary>
        static T Configure<T>(T item, Action<T> configure)
        {
            // Runs the configuration on the instance itself before it is returned, so any
            // exception from the delegate propagates out of the initializer.
            configure(item);
            // Returns the very instance it was given, not a copy, so the configured object is the
            // one placed into the view tree.
            return item;
        }
    }
}
