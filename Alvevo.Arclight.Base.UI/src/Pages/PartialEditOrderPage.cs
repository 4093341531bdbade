/*
 * Builds the order-edit page's visual tree in code rather than markup. InitializeComponent sets
 * page-level bindings and then calls the Create methods, each of which builds one region and binds
 * it to view-model paths such as commands and flags. The regions are a top bar with a title and
 * customer summary, a bottom panel of upload choices, and a three-row main grid. That grid holds
 * an order status bar, a scrollable add-ons control overlaid by a busy bar and separator, and
 * cancel and save buttons. Styles, colors, fonts and converters come from application resources
 * through GetResource.
 */
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
using Alvevo.Arclight.Base.UI.Views.Controls;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class PartialEditOrderPage : BaseContentPage<PartialEditOrderViewModel>
    {
        /// <summary>
        /// Holds the page itself so bindings can name it as their source. It must be assigned
        /// before the Create methods run, since they pass it as the binding source.
        /// </summary>
        private PartialEditOrderPage This;
        /// <summary>
        /// The vertical stack in the upload panel holding the Device and Camera rows. All three
        /// fields are filled by CreateUploadOptions.
        /// </summary>
        private StackLayout DeviceFiles;
        private StackLayout Device;
        private StackLayout Camera;

        /// <summary>
        /// The page-level Title binding is OneTime, so it reads Title once. Later changes reach
        /// only the top bar label, which binds Title without that mode.
        /// </summary>
        private void InitializeComponent()
        {
            This = this;

            SetBinding(TitleProperty, new Binding("Title", BindingMode.OneTime));
            SetBinding(IsPopupVisibleProperty, new Binding("IsPopupVisible"));
            SetValue(IsTopBarVisibleProperty, true);
            SetValue(NavigationPage.HasNavigationBarProperty, false);

            SetValue(TopBarContentProperty, CreateTopBar());
            SetValue(BottomContentProperty, CreateUploadOptions());
            Content = CreateMainContent();
        }

        /// <summary>
        /// Returns the resource only when an application exists, the key is found and the value is
        /// a T. Otherwise it returns default(T): null for Style, string or a converter, and the
        /// zero value for a struct such as Color.
        /// </summary>
        private static T GetResource<T>(string key)
        {
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is T typed)
            {
                return typed;
            }

            return default;
        }

        private Grid CreateTopBar()
        {
            // The column widths are 2 and 1.5 stars. On a 350-unit-wide bar the title gets 200
            // units and the customer summary gets 150.
            var topBar = new Grid
            {
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) }
                }
            };
            // Binds to the page's BindingContext.DataContext, so "Title" and "SelectedUser" below
            // resolve against that object rather than the page's context itself.
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: This));

            var titleLabel = new Label
            {
                AutomationId = "titlePartialEditOrderPage",
                Style = GetResource<Style>("HeaderTitleLeft")
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            topBar.Children.Add(titleLabel);

            var customerSummary = new CustomerSummary();
            Grid.SetColumn(customerSummary, 1);
            // Passes the selected user to CustomerSummary, which sits in the right-hand column.
            customerSummary.SetBinding(CustomerSummary.SelectedUserItemViewModelProperty, new Binding("SelectedUser"));
            topBar.Children.Add(customerSummary);

            return topBar;
        }

        private StackLayout CreateUploadOptions()
        {
            var container = new StackLayout
            {
                Style = GetResource<Style>("StackLayoutFABContainer")
            };
            // Uses the same DataContext source as the top bar, so the command paths given to each
            // upload row resolve against it through inheritance.
            container.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: This));

            container.Children.Add(new Label
            {
                FontSize = 14,
                Style = GetResource<Style>("LabelMain"),
                Text = "Upload From"
            });

            container.Children.Add(new BoxView
            {
                Margin = new Thickness(0, 5),
                Style = GetResource<Style>("Separator")
            });

            DeviceFiles = new StackLayout { Orientation = StackOrientation.Vertical };

            // The arguments are the command path, icon glyph, automation id and label text. Device
            // Files invokes SelectPhotoCommand and Camera invokes TakePhotoCommand.
            Device = CreateUploadOption("SelectPhotoCommand", "\uF07B", "btnDeviceFiles", "Device Files");
            DeviceFiles.Children.Add(Device);

            Camera = CreateUploadOption("TakePhotoCommand", "\uF030", "btnCamera", "Camera");
            DeviceFiles.Children.Add(Camera);

            container.Children.Add(DeviceFiles);

            return container;
        }

        /// <summary>
        /// Builds one tappable horizontal row of an icon label and a text label. The tap goes
        /// through TouchEffect, whose command is bound by path on the row's inherited context and
        /// shows a native ripple in the RippleColor resource.
        /// </summary>
        private StackLayout CreateUploadOption(string commandPath, string icon, string automationId, string text)
        {
            var option = new StackLayout
            {
                Padding = new Thickness(0, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };
            option.SetBinding(TouchEffect.CommandProperty, new Binding(commandPath));
            option.SetValue(TouchEffect.NativeAnimationProperty, true);
            option.SetValue(TouchEffect.NativeAnimationColorProperty, GetResource<Color>("RippleColor"));

            option.Children.Add(new Label
            {
                FontFamily = GetResource<string>("FontAwesomeSolid"),
                HorizontalTextAlignment = TextAlignment.Center,
                Text = icon
            });

            option.Children.Add(new Label
            {
                Padding = new Thickness(10, 0, 0, 0),
                AutomationId = automationId,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = GetResource<Style>("LabelSecondary"),
                Text = text
            });

            return option;
        }

        private Grid CreateMainContent()
        {
            // The rows are Auto, Star, Auto. The status bar takes row 0, the scroll view, progress
            // bar and separator share row 1, and the buttons take row 2.
            var root = new Grid
            {
                BackgroundColor = GetResource<Color>("GreyBaseBackground"),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The status bar is given no row, so it defaults to row 0.
            root.Children.Add(CreateOrderStatusBar());

            var addonsScroll = new ScrollView { Content = CreateCheckoutAddons() };
            Grid.SetRow(addonsScroll, 1);
            root.Children.Add(addonsScroll);

            // Shares row 1 with the scroll view and is added after it, so it draws on top at the
            // row's top edge, and only while IsBusy is true.
            var progressBar = new SfLinearProgressBar { VerticalOptions = LayoutOptions.Start };
            Grid.SetRow(progressBar, 1);
            progressBar.SetBinding(IsVisibleProperty, new Binding("IsBusy"));
            root.Children.Add(progressBar);

            // The separator is also pinned to the top of row 1 and is added last, so it sits above
            // both the scroll view and the progress bar.
            var separator = new BoxView
            {
                Style = GetResource<Style>("Separator"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(separator, 1);
            root.Children.Add(separator);

            // The row is set inside CreateActionButtons, not here.
            root.Children.Add(CreateActionButtons());

            return root;
        }

        private Grid CreateOrderStatusBar()
        {
            var statusBar = new Grid
            {
                Background = GetResource<Brush>("BoGradientBrush"),
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            // The bar hides while IsEditingEpodDetails is true. If the converter resource is
            // missing, the converter is null and visibility follows the flag directly.
            statusBar.SetBinding(IsVisibleProperty, new Binding("IsEditingEpodDetails", converter: GetResource<IValueConverter>("InverseBoolConverter")));

            var statusLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            var statusLabel = new Label
            {
                FontSize = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = GetResource<Style>("LabelMain")
            };
            statusLabel.SetBinding(Label.TextProperty, new Binding("OrderStatus"));
            statusLayout.Children.Add(statusLabel);

            var editIcon = new Label
            {
                AutomationId = "btnEditOrderStatus",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                Style = GetResource<Style>("IconFontArclight"),
                Text = "\uE869",
                VerticalOptions = LayoutOptions.Center
            };
            // Only the icon depends on CanChangeOrderStatus. The button's command below is bound
            // whatever this flag's value.
            editIcon.SetBinding(IsVisibleProperty, new Binding("CanChangeOrderStatus"));
            statusLayout.Children.Add(editIcon);

            // The whole status layout is the button's content, so tapping anywhere on the bar runs
            // ChangeOrderStatusCommand.
            var statusButton = new SfButton
            {
                Margin = new Thickness(16, 0, 16, 12),
                Padding = new Thickness(16, 10),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = GetResource<Style>("ButtonRoundedDefault"),
                Content = statusLayout
            };
            statusButton.SetBinding(SfButton.CommandProperty, new Binding("ChangeOrderStatusCommand"));
            statusBar.Children.Add(statusButton);

            return statusBar;
        }

        private BoCheckoutAddonsControl CreateCheckoutAddons()
        {
            var addons = new BoCheckoutAddonsControl
            {
                Padding = new Thickness(16, 0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            // The control's add-attachment action is wired to ShowFilePickerCommand.
            addons.SetBinding(BoCheckoutAddonsControl.AddAttachmentCommandProperty, new Binding("ShowFilePickerCommand"));
            addons.SetBinding(BoCheckoutAddonsControl.CheckoutAddonsProperty, new Binding("CheckoutAddOns"));
            // When HasCheckoutAddOns is false, only the control is hidden; its scroll view stays
            // in row 1.
            addons.SetBinding(IsVisibleProperty, new Binding("HasCheckoutAddOns"));

            return addons;
        }

        private Grid CreateActionButtons()
        {
            var actions = new Grid
            {
                Padding = new Thickness(16),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // The row is set on the grid before it is returned, so CreateMainContent places it in
            // row 2 without further work.
            Grid.SetRow(actions, 2);

            var cancelButton = new SfButton
            {
                BorderColor = GetResource<Color>("VeryLightGray"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("PopupButtonInvertedStyle"),
                Text = (string)new TranslateExtension { Text = "Cancel" }.ProvideValue(null),
                TextColor = GetResource<Color>("Gray")
            };
            Grid.SetColumn(cancelButton, 0);
            // The border width is applied through the SfBorder attached property rather than a
            // button property.
            cancelButton.SetValue(SfBorder.BorderThicknessProperty, new Thickness(1));
            cancelButton.SetBinding(SfButton.CommandProperty, new Binding("CancelCommand"));
            actions.Children.Add(cancelButton);

            var saveButton = new SfButton
            {
                AutomationId = "btnSave",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetResource<Style>("PopupButtonStyle"),
                Text = "Save Changes"
            };
            Grid.SetColumn(saveButton, 1);
            saveButton.SetBinding(SfButton.CommandProperty, new Binding("SaveChangesCommand"));
            actions.Children.Add(saveButton);

            return actions;
        }
    }
}
