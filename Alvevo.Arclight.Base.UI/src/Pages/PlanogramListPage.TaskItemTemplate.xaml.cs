/*
 * Builds in code the row template for the task items on the planogram list page. Each row holds a
 * default product image, the bound task name, a percentage label with a progress bar, and a round
 * completion badge, followed by a full-width separator. CreateTaskItemTemplate returns a
 * DataTemplate whose factory binds each new row to the item's TaskName, TaskPercentage,
 * IsTaskRunning and IsTaskCompleted. Colour changes come from data triggers built by
 * CreateDataTrigger. Styles, colours and fonts come from GetStaticResource, which checks the
 * page's resources before the application's.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Forms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PlanogramListPage : BaseContentPage<PlanogramListViewModel>
    {
        /// <summary>
        /// Only returns the template; the body of the lambda runs each time the list needs a new
        /// row view, so every GetStaticResource lookup below also happens at that point rather than
        /// here.
        /// </summary>
        private DataTemplate CreateTaskItemTemplate()
        {
            // Every call of this factory builds a separate view tree, and its bindings resolve
            // against whichever task item becomes that row's BindingContext.
            return new DataTemplate(() =>
            {
                var itemLayout = new StackLayout
                {
                    Padding = new Thickness(16, 0),
                    Style = GetStaticResource<Style>("BaseStackLayout"),
                    Spacing = 0
                };

                // Three columns: the image and the status badge take only their own width (Auto),
                // and the details column in the middle takes all the space left over (Star).
                var rowGrid = new Grid
                {
                    Padding = new Thickness(0, 14),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var imageBorder = new SfBorder
                {
                    IsVisible = true,
                    VerticalOptions = LayoutOptions.Center,
                    Style = GetStaticResource<Style>("SFBorderImage"),
                    HeightRequest = 32,
                    WidthRequest = 32,
                    BorderWidth = 0
                };

                // The source is a fixed embedded resource and is not bound, so every row shows the
                // same default image.
                var productImage = new CachedImage
                {
                    AutomationId = "btnProductImage",
                    Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Alvevo.Arclight.Base.UI.Resources.Images.UIAssets.ProductDefaultImg.jpg"),
                    Aspect = Aspect.AspectFit,
                    Style = GetStaticResource<Style>("FFImageSize")
                };

                imageBorder.Content = productImage;
                rowGrid.Children.Add(imageBorder);

                var detailsLayout = new StackLayout
                {
                    Margin = new Thickness(8, 0),
                    Spacing = 4,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(detailsLayout, 1);

                var taskNameLabel = new Label
                {
                    AutomationId = "textTaskName",
                    Style = GetStaticResource<Style>("LabelMain")
                };
                taskNameLabel.SetBinding(Label.TextProperty, nameof(JourneyPlanTaskListItemViewModel.TaskName));
                detailsLayout.Children.Add(taskNameLabel);

                // The two star columns share the width 1.2 to 8.8, so the percentage label gets
                // 12% of the row's middle column and the progress bar gets 88%.
                var progressGrid = new Grid
                {
                    IsVisible = false,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(8.8, GridUnitType.Star) }
                    }
                };

                var percentageLabel = new Label
                {
                    Style = GetStaticResource<Style>("LabelSecondaryBold"),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // These two triggers colour the percentage text according to IsTaskRunning:
                // DangerColor when it is False and DarkSuccessColor when it is True.
                percentageLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTaskRunning", "False",
                    new Setter { Property = Label.TextColorProperty, Value = GetStaticResource<object>("DangerColor") }));
                percentageLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTaskRunning", "True",
                    new Setter { Property = Label.TextColorProperty, Value = GetStaticResource<object>("DarkSuccessColor") }));

                // The bound span is followed by a fixed "%" span, so a TaskPercentage of 45
                // appears as "45%".
                var percentageSpan = new Span();
                percentageSpan.SetBinding(Span.TextProperty, nameof(JourneyPlanTaskListItemViewModel.TaskPercentage));
                percentageLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        percentageSpan,
                        new Span { Text = "%" }
                    }
                };
                progressGrid.Children.Add(percentageLabel);

                var progressBar = new SfLinearProgressBar
                {
                    VerticalOptions = LayoutOptions.Center,
                    IsIndeterminate = false,
                    HeightRequest = 8,
                    CornerRadius = 16,
                    AnimationDuration = 0
                };
                Grid.SetColumn(progressBar, 1);
                // The bar and the label read the same TaskPercentage value, so the number and the
                // bar change together.
                progressBar.SetBinding(SfLinearProgressBar.ProgressProperty, nameof(JourneyPlanTaskListItemViewModel.TaskPercentage));
                // Unlike the static lookups, a dynamic resource is read from the resource
                // dictionaries by key, so a later replacement of DarkSuccessColor recolours the
                // bar.
                progressBar.SetDynamicResource(SfLinearProgressBar.ProgressColorProperty, "DarkSuccessColor");
                progressBar.TrackColor = GetStaticResource<Color>("GreyBaseBackground");
                progressBar.TrackHeight = 8;
                progressGrid.Children.Add(progressBar);

                detailsLayout.Children.Add(progressGrid);
                rowGrid.Children.Add(detailsLayout);

                var statusBorder = new SfBorder
                {
                    VerticalOptions = LayoutOptions.Center,
                    IsVisible = true,
                    BorderWidth = 2
                };
                Grid.SetColumn(statusBorder, 2);
                // This dynamic Gray is the border's base colour; the IsTaskCompleted triggers
                // below set their own colours over it while their condition matches.
                statusBorder.SetDynamicResource(SfBorder.BorderColorProperty, "Gray");
                statusBorder.Style = GetStaticResource<Style>("SFBorderImage");
                statusBorder.HeightRequest = 26;
                statusBorder.WidthRequest = 26;
                // A radius of 13, half of the 26 by 26 size, turns the border into a circle.
                statusBorder.CornerRadius = new Thickness(13);
                // An unfinished task shows a gray ring on white; a completed task fills the circle
                // with DarkSuccessColor, and the glyph turns white through the checkLabel triggers
                // below.
                statusBorder.Triggers.Add(CreateDataTrigger(typeof(SfBorder), "IsTaskCompleted", "False",
                    new Setter { Property = SfBorder.BorderColorProperty, Value = GetStaticResource<object>("Gray") },
                    new Setter { Property = SfBorder.BackgroundColorProperty, Value = Color.White }));
                statusBorder.Triggers.Add(CreateDataTrigger(typeof(SfBorder), "IsTaskCompleted", "True",
                    new Setter { Property = SfBorder.BorderColorProperty, Value = GetStaticResource<object>("DarkSuccessColor") },
                    new Setter { Property = SfBorder.BackgroundColorProperty, Value = GetStaticResource<object>("DarkSuccessColor") }));

                var checkLabel = new Label();
                // Gives each badge an automation id that depends on its row; a task named "Milk"
                // gets "MilkTaskCheckCircle".
                checkLabel.SetBinding(Label.AutomationIdProperty, new Binding(nameof(JourneyPlanTaskListItemViewModel.TaskName), stringFormat: "{0}TaskCheckCircle"));
                Grid.SetColumn(checkLabel, 2);
                checkLabel.FontSize = 13;
                checkLabel.Style = GetStaticResource<Style>("IconFontArclight");
                checkLabel.Text = "\uF00C";
                checkLabel.FontFamily = GetStaticResource<string>("FontAwesomeSolid");
                checkLabel.TextColor = GetStaticResource<Color>("Gray");
                checkLabel.HorizontalTextAlignment = TextAlignment.Center;
                checkLabel.VerticalTextAlignment = TextAlignment.Center;
                checkLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTaskCompleted", "False",
                    new Setter { Property = Label.TextColorProperty, Value = GetStaticResource<object>("Gray") }));
                checkLabel.Triggers.Add(CreateDataTrigger(typeof(Label), "IsTaskCompleted", "True",
                    new Setter { Property = Label.TextColorProperty, Value = Color.White }));

                statusBorder.Content = checkLabel;
                rowGrid.Children.Add(statusBorder);

                itemLayout.Children.Add(rowGrid);

                // The negative horizontal margin cancels the item's 16-unit side padding, so the
                // separator runs across the full row width.
                var separator = new BoxView
                {
                    Margin = new Thickness(-16, 0),
                    Style = GetStaticResource<Style>("Separator")
                };
                itemLayout.Children.Add(separator);

                return itemLayout;
            });
        }

        /// <summary>
        /// The binding path is relative to the target's BindingContext, here the row's task item.
        /// Setters are added in the order given, and a call with no setters returns a trigger that
        /// changes nothing.
        /// </summary>
        private static DataTrigger CreateDataTrigger(Type targetType, string path, object value, params Setter[] setters)
        {
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(path),
                Value = value
            };

            foreach (var setter in setters)
                trigger.Setters.Add(setter);

            return trigger;
        }

        /// <summary>
        /// Looks up the page's own Resources first and then the application-wide dictionary. The
        /// stored object is cast straight to T, so a value of another type throws on the cast.
        /// </summary>
        private T GetStaticResource<T>(string key)
        {
            // A key found on the page takes precedence over an entry with the same key in the
            // application's resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            // If the page has no matching key, Application.Current.Resources must hold it.
            return (T)Application.Current.Resources[key];
        }
    }
}
