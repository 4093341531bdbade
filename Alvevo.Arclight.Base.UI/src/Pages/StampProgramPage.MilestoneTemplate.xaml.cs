/*
 * Builds in code the view for one milestone cell of the stamp program page. Each call returns a
 * new tree whose bindings resolve against the item set as its binding context. A round badge shows
 * the item's NumberText and runs its popup command on tap, and a date label appears below it only
 * while IsDateVisible is set. Triggers on the item's flags change the badge colour and the label
 * fonts.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StampProgramPage
    {
        #region Templates

        private static View CreateMilestoneTemplate()
        {
            var container = new StackLayout();
            // The item's Column value chooses the grid column this cell takes when it is placed
            // inside a Grid.
            container.SetBinding(Grid.ColumnProperty, "Column");

            // With a 45 by 45 size, the corner radius of 50 makes the badge round; the transparent
            // border leaves only the background fill visible.
            var border = new SfBorder()
            {
                BorderColor = Color.Transparent,
                Padding = new Thickness(4),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 45,
                HeightRequest = 45,
                CornerRadius = new Thickness(50),
                Triggers =
                {
                    new DataTrigger(typeof(SfBorder))
                    {
                        // The badge background follows the same IsDateVisible flag that shows the
                        // date label, so a dated milestone is filled and an undated one is grey.
                        // DynamicResource lets the colour follow later changes to the
                        // SecondaryColor resource.
                        Binding = new Binding("IsDateVisible"),
                        Value = "true",
                        Setters =
                        {
                            new Setter
                            {
                                Property = SfBorder.BackgroundColorProperty,
                                Value = new DynamicResource("SecondaryColor")
                            }
                        }
                    },
                    new DataTrigger(typeof(SfBorder))
                    {
                        Binding = new Binding("IsDateVisible"),
                        Value = "false",
                        Setters =
                        {
                            new Setter
                            {
                                Property = SfBorder.BackgroundColorProperty,
                                Value = Color.LightGray
                            }
                        }
                    }
                }
            };

            var numberLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style) Application.Current.Resources["LabelSecondaryBold"],
                FontSize = 18,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsReward"),
                        Value = "true",
                        Setters =
                        {
                            new Setter
                            {
                                // Reward milestones switch the number label to the FontArclight
                                // font family.
                                Property = Label.FontFamilyProperty,
                                Value = Application.Current.Resources["FontArclight"],
                            }
                        }
                    },
                    new DataTrigger(typeof(Label))
                    {
                        Binding = new Binding("IsFullyRedeemed"),
                        Value = "true",
                        Setters =
                        {
                            new Setter
                            {
                                // The 8d literal is a double to match the double FontSize
                                // property; fully redeemed milestones also get centred text and
                                // the same bold style.
                                Property = Label.FontSizeProperty,
                                Value = 8d
                            },
                            new Setter
                            {
                                Property = Label.HorizontalTextAlignmentProperty,
                                Value = TextAlignment.Center
                            },
                            new Setter
                            {
                                Property = VisualElement.StyleProperty,
                                Value = Application.Current.Resources["LabelSecondaryBold"]
                            },
                        }
                    }
                }
            };
            numberLabel.SetBinding(Label.TextProperty, "NumberText");

            // Only the number label carries the tap gesture, so taps on the date label do nothing.
            // The command comes from each item, not from the page.
            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ShowStampProgramPopupCommand");
            numberLabel.GestureRecognizers.Add(tapGesture);

            border.Content = numberLabel;
            container.Children.Add(border);

            var dateLabel = new Label
            {
                Style = (Style) Application.Current.Resources["LabelSecondary"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 13,
                Triggers =
                {
                    new DataTrigger(typeof(Label))
                    {
                        // On small devices the date text shrinks from 13 to 8.
                        Binding = new Binding("IsSmallDevice"),
                        Value = "true",
                        Setters = { new Setter { Property = Label.FontSizeProperty, Value = 8d } }
                    }
                }
            };
            // Visibility and text come from the item, so undated milestones show only the badge.
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, "IsDateVisible");
            dateLabel.SetBinding(Label.TextProperty, "UpdatedDateText");
            container.Children.Add(dateLabel);

            return container;
        }

        #endregion
    }
}
