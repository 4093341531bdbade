/*
 * Builds in code the visual tree for one product license row of the customer details view, and
 * returns it as a SwipeView. The row is a white five-row grid: status badge with name and Edit
 * link, valid-till date, product group, attachments, and a separator. A swipe to the left reveals
 * a red delete button. Data bindings resolve against the row's own binding context (IsExpired,
 * LicenseName, ExpiryDateString, ProductGroupString, MediaAttachments). The edit and delete
 * commands are instead looked up on the enclosing CustomerDetails through
 * SelectedUserItemViewModel, and each receives the row item as its parameter. Fixed captions pass
 * through TranslateText once, when the tree is built.
 */
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class CustomerDetails : ContentView
    {
        private sealed partial class LicenseItemTemplate
        {
            /// <summary>
            /// Each call builds a completely new tree and caches nothing, so every row gets its own
            /// controls, triggers and bindings. Most resources are read from
            /// Application.Current.Resources at this moment, so every key used here must already be
            /// registered before the first row is created.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The delete button is a padded grid holding a single icon-font glyph, 40 units of
                // padding left and right and 32 top and bottom. Its background is DangerColor,
                // read once here rather than tracked as a dynamic resource.
                var deleteItemLayout = new Grid
                {
                    Padding = new Thickness(40, 32),
                    AutomationId = "btnDeleteProduct",
                    BackgroundColor = (Color)Application.Current.Resources["DangerColor"],
                    Children =
                    {
                        new Label
                        {
                            // The "as Style" cast yields null when the resource is not a Style,
                            // leaving the label unstyled rather than throwing.
                            Style = Application.Current.Resources["IconFontArclight"] as Style,
                            Text = "\uE863",
                            TextColor = Color.White
                        }
                    }
                };
                // TouchEffect turns the plain grid into a tappable control with a native ripple in
                // RippleColor. The tap is handled here, not through a SwipeItem Invoked event.
                deleteItemLayout.SetValue(TouchEffect.NativeAnimationProperty, true);
                deleteItemLayout.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)Application.Current.Resources["RippleColor"]);
                // The row's binding context is the license item, so the command has to come from
                // an ancestor. The binding walks up the visual tree to the CustomerDetails view
                // and reads DeleteProductLicenseCommand from its SelectedUserItemViewModel.
                deleteItemLayout.SetBinding(TouchEffect.CommandProperty, new Binding
                {
                    Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CustomerDetails)),
                    Path = "SelectedUserItemViewModel.DeleteProductLicenseCommand"
                });
                // The "." path passes the row's whole binding context, the license item itself, as
                // the command parameter, so the command knows which license to delete.
                deleteItemLayout.SetBinding(TouchEffect.CommandParameterProperty, new Binding("."));

                // In Reveal mode the delete button lies beneath the content and is uncovered as
                // the content slides. RemainOpen keeps the row swiped open after the button is
                // tapped, so nothing here closes it.
                var rightItems = new SwipeItems
                {
                    Mode = SwipeMode.Reveal,
                    SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.RemainOpen
                };
                // SwipeItemView hosts arbitrary content, which lets the custom grid serve as the
                // only right-side swipe item.
                rightItems.Add(new SwipeItemView { Content = deleteItemLayout });

                // The badge text defaults to the translated "Active" and flips to "Expired"
                // through the trigger below. Both strings are fixed when the row is built, so a
                // later language change does not update them.
                var statusLabel = new Label
                {
                    AutomationId = "textProductLicenseStatus",
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 10,
                    Margin = new Thickness(4, 1),
                    Style = Application.Current.Resources["LabelMain"] as Style,
                    Text = TranslateText("Active"),
                    Triggers =
                    {
                        new DataTrigger(typeof(Label))
                        {
                            // The trigger fires when the bound IsExpired value matches "True". It
                            // then swaps the text and colour, and restores the earlier values when
                            // the match ends.
                            Binding = new Binding("IsExpired"),
                            Value = "True",
                            Setters =
                            {
                                new Setter
                                {
                                    Property = Label.TextProperty,
                                    Value = TranslateText("Expired")
                                },
                                new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["DangerColor"] }
                            }
                        }
                    }
                };
                // The non-expired text colour is taken from the DarkSuccessColor resource and
                // follows changes to it, while the expired state uses DangerColor from the
                // trigger.
                statusLabel.SetDynamicResource(Label.TextColorProperty, "DarkSuccessColor");

                // The border wraps the status label as a badge and uses the same pattern as the
                // label: success colours by default, danger background and border while IsExpired
                // matches "True".
                var statusBorder = new SfBorder
                {
                    VerticalOptions = LayoutOptions.Center,
                    BorderWidth = 1,
                    Margin = new Thickness(0),
                    Padding = new Thickness(4, 0),
                    Style = Application.Current.Resources["SFBorderBadge"] as Style,
                    Triggers =
                    {
                        new DataTrigger(typeof(SfBorder))
                        {
                            Binding = new Binding("IsExpired"),
                            Value = "True",
                            Setters =
                            {
                                new Setter
                                {
                                    Property = SfBorder.BackgroundColorProperty,
                                    Value = Application.Current.Resources["DangerBackgroundColor"]
                                },
                                new Setter
                                {
                                    Property = SfBorder.BorderColorProperty,
                                    Value = Application.Current.Resources["DangerColor"]
                                },
                            },
                        }
                    },
                    Content = statusLabel
                };
                // The default badge background and border colours come from dynamic resources
                // rather than fixed values, so they follow theme resource changes.
                statusBorder.SetDynamicResource(SfBorder.BackgroundColorProperty, "BackgroundSuccessColor");
                statusBorder.SetDynamicResource(SfBorder.BorderColorProperty, "DarkSuccessColor");

                // The name label sits in the star-sized middle column of the top row, taking
                // whatever width the badge and Edit link leave.
                var licenseNameLabel = new Label
                {
                    AutomationId = "textProductLicenseName",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["LabelMain"] as Style
                };
                licenseNameLabel.SetBinding(Label.TextProperty, new Binding("LicenseName"));

                // Editing mirrors deleting. The gesture's command is EditProductLicenseCommand,
                // reached through the ancestor CustomerDetails, and its parameter is the row item.
                var editTapGesture = new TapGestureRecognizer();
                editTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding
                {
                    Source = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CustomerDetails)),
                    Path = "SelectedUserItemViewModel.EditProductLicenseCommand"
                });
                editTapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                // The Edit link sits in the right auto-sized column. Its 8-unit right padding
                // keeps the text off the row's edge.
                var editLabel = new Label
                {
                    AutomationId = "textEditProductLicense",
                    Padding = new Thickness(0, 0, 8, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["LabelMain"] as Style,
                    Text = TranslateText("Edit"),
                    GestureRecognizers = { editTapGesture }
                };
                // Font size and colour come from dynamic resources, so the link follows
                // FontSizeMicro and PrimaryColor when they change.
                editLabel.SetDynamicResource(Label.FontSizeProperty, "FontSizeMicro");
                editLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

                // The expiry is bound as a ready-made string, so all date formatting is left to
                // the item's ExpiryDateString.
                var validDateLabel = new Label
                {
                    AutomationId = "textValidDate",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["LabelSecondary"] as Style
                };
                validDateLabel.SetBinding(Label.TextProperty, new Binding("ExpiryDateString"));

                // The product group is likewise bound as a preformatted ProductGroupString from
                // the item.
                var productGroupLabel = new Label
                {
                    AutomationId = "textProductGroup",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["LabelSecondary"] as Style
                };
                productGroupLabel.SetBinding(Label.TextProperty, new Binding("ProductGroupString"));

                // BindableLayout fills this horizontal stack with one child per entry in the
                // item's MediaAttachments, spaced 10 units apart. When the collection is empty the
                // stack has no children, but the Attachment caption still shows.
                var attachmentLayout = new StackLayout
                {
                    Spacing = 10,
                    AutomationId = "btnAttachedImageOrderPage",
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Horizontal
                };
                attachmentLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("MediaAttachments"));
                // The template selector is set once as a value, not bound. Every row therefore
                // uses the same selector instance from application resources to choose a template
                // for each attachment.
                attachmentLayout.SetValue(BindableLayout.ItemTemplateSelectorProperty, Application.Current.Resources["MediaAttachmentTemplateSelector"]);

                // The white background hides the red delete button until the user swipes. All five
                // rows are auto-sized, so the row height is the sum of its contents.
                var swipeView = new SwipeView
                {
                    BackgroundColor = Color.White,
                    RightItems = rightItems,
                    Content = new Grid
                    {
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                        },
                        Children =
                        {
                            {
                                new Grid
                                {
                                    // The top row uses three columns: the auto-sized badge, the
                                    // star-sized name, and the auto-sized Edit link.
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition { Width = GridLength.Auto },
                                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                        new ColumnDefinition { Width = GridLength.Auto },
                                    },
                                    Children =
                                    {
                                        { statusBorder, 0, 0 },
                                        { licenseNameLabel, 1, 0 },
                                        { editLabel, 2, 0 }
                                    }
                                },
                                0, 0
                            },
                            {
                                new Grid
                                {
                                    // Each caption row uses two columns: a small bordered caption
                                    // chip in the auto-sized first column and its value in the
                                    // star-sized second column.
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition { Width = GridLength.Auto },
                                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    },
                                    Children =
                                    {
                                        {
                                            new SfBorder
                                            {
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Start,
                                                CornerRadius = 2,
                                                Padding = new Thickness(4, 0),
                                                Style = Application.Current.Resources["SFBorderImage"] as Style,
                                                Content = new Label
                                                {
                                                    Style = Application.Current.Resources["LabelSKU"] as Style,
                                                    Text = TranslateText("ValidTill")
                                                }
                                            },
                                            0, 0
                                        },
                                        { validDateLabel, 1, 0 }
                                    }
                                },
                                0, 1
                            },
                            {
                                new Grid
                                {
                                    // This is the same caption and value layout, here for the
                                    // product group.
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition { Width = GridLength.Auto },
                                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    },
                                    Children =
                                    {
                                        {
                                            new SfBorder
                                            {
                                                VerticalOptions = LayoutOptions.Center,
                                                HorizontalOptions = LayoutOptions.Start,
                                                CornerRadius = 2,
                                                Padding = new Thickness(4, 0),
                                                Style = Application.Current.Resources["SFBorderImage"] as Style,
                                                Content = new Label
                                                {
                                                    Style = Application.Current.Resources["LabelSKU"] as Style,
                                                    Text = TranslateText("ProductGroup")
                                                }
                                            },
                                            0, 0
                                        },
                                        { productGroupLabel, 1, 0 }
                                    }
                                },
                                0, 2
                            },
                            {
                                new Grid
                                {
                                    // This is the same caption and value layout, with the
                                    // attachment stack as the value.
                                    ColumnDefinitions =
                                    {
                                        new ColumnDefinition { Width = GridLength.Auto },
                                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    },
                                    Children =
                                    {
                                        {
                                            new SfBorder
                                            {
                                                // Unlike the other chips, this one is aligned to the
                                                // top. When attachment thumbnails make the row tall,
                                                // the caption stays level with the first line
                                                // instead of centring.
                                                VerticalOptions = LayoutOptions.Start,
                                                HorizontalOptions = LayoutOptions.Start,
                                                CornerRadius = 2,
                                                Padding = new Thickness(4, 0),
                                                Style = Application.Current.Resources["SFBorderImage"] as Style,
                                                Content = new Label
                                                {
                                                    Style = Application.Current.Resources["LabelSKU"] as Style,
                                                    Text = TranslateText("Attachment")
                                                }
                                            },
                                            0, 0
                                        },
                                        { attachmentLayout, 1, 0 }
                                    }
                                },
                                0, 3
                            },
                            {
                                new BoxView
                                {
                                    // The separator takes the last row, dividing this license from
                                    // the next one in the list.
                                    Style = Application.Current.Resources["Separator"] as Style,
                                    Margin = new Thickness(0)
                                },
                                0, 4
                            }
                        }
                    }
                };

                // The SwipeView is the root of the row and is returned as an object.
                return swipeView;
            }

            /// <summary>
            /// This reuses the translation markup extension from XAML, calling ProvideValue
            /// directly with no service provider. The explicit cast throws if the extension ever
            /// returns a non-string value.
            /// </summary>
            private static string TranslateText(string text)
            {
                return (string)new TranslateExtension { Text = text }.ProvideValue(null);
            }
        }
    }
}
