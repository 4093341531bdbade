/*
 * Sets up and loads a stamp programme page. The constructor hands the XAML-created controls to the
 * base class's layout, cover, popup and four loading-panel slots, hides the popup when not in
 * popup mode, and paints the navigation bar from application resources. Each time the page appears
 * it awaits `CheckConfiguration`. It then either starts a fresh load (reset the view model, log an
 * analytics event, size and show the loading panel, fetch details) or, if the view model is
 * already refreshing, runs its refresh command. A helper builds row templates for milestone grids.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Xamarin.Forms.Internals;
using Alvevo.Arclight.Base.Core.Utilities;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using static Xamarin.CommunityToolkit.Markup.GridRowsColumns;
using SharedLib.Model;
using System.Windows;
using Point = Xamarin.Forms.Point;
using Syncfusion.Licensing;
using Analytics;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StampProgramPage : BaseContentPage<StampProgramViewModel>
    {
        public StampProgramPage() : base ()
        {
            InitializeComponent();
            GridResources = this.Resources;
            // These assignments must follow `InitializeComponent`, because the named XAML fields
            // are only created there.
            this.Root = Grid;
            this.MainLayout = MainStack;
            this.MainCover = MainScrollView;
            this.InitialLoadingPanelLayout = InitialLoadingPanelBgTopBar;
            this.InitialLoadingPanelLayout2 = InitialLoadingPanelBg;
            this.InitialLoadingPanelLayout3 = InitialLoadingPanel;
            this.InitialLoadingPanelLayout4 = InitialLoadingPanelBgBtm;
            this.BasePopup = Popup;
            InitialLoadingPanelLayout.SetDynamicResource(Image.SourceProperty, Constants.ColorConstants.SplashScreenImageDefaultKey);

            this.This.SetDynamicResource(TitleProperty, Constants.ResourceKeyConstants.AppNameKey);

            if (!POPUPMODE)
            {
                if (DeviceInfo.Platform != DevicePlatform.UWP)
                {
                    // The cover width is fixed at 300 only in portrait on non-UWP platforms;
                    // landscape keeps the layout's own width.
                    if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                        this.MainCover.WidthRequest = 300;
                }
                // Outside popup mode the popup is unbound, sized to zero, hidden and closed, so it
                // takes no space and shows nothing.
                this.Popup.BindingContext = null;
                this.Popup.WidthRequest = 0;
                this.Popup.HeightRequest = 0;
                Popup.IsVisible = false;
                this.Popup.IsOpen = false;
            }

            // The resource values are cast directly, so these keys must hold a `Color` and a
            // `LinearGradientBrush`.
            this.NavigationPage.BarBackgroundColor = (Color)Application.Current.Resources[Constants.ColorConstants.PrimaryGradientColorKey];
            var navBar = this.NavigationPage.FindByName<StackLayout>("NavigationBarLayout");
            navBar.Background = (LinearGradientBrush)Application.Current.Resources[Constants.ColorConstants.PrimaryBannerBrushKey];
            navBar.BackgroundColor = Color.Transparent;            
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaited before the `try`, so an exception thrown here skips the log-and-alert
            // handler below.
            await CheckConfiguration();
            try
            {
                // If the binding context is not a `StampProgramViewModel`, this is null and the
                // next access throws into the catch block.
                var ViewModel = (this.BindingContext as StampProgramViewModel);
                // prepare for loading
                InitialLoadingPanel.IsVisible = true;
                this.MainCover.Opacity = 0;
                // A refresh already in progress skips the reset, analytics and loading-panel setup
                // and just runs the refresh command.
                if (!ViewModel.IsRefreshing)
                {
                    ViewModel.ResetStuff();

                    Dictionary<string, string> Metadata = new Dictionary<string, string>();
                    Metadata.Add("targetType", Constants.ResourceKeyConstants.ModuleTypeKey);
                    Metadata.Add("targetKey", this.BindingContext.GetType().Name);
                    new AnalyticsEvent(Constants.ResourceKeyConstants.AnalyticsTypeInitialise, Metadata).Log();

                    InitialLoadingPanelBgTopBar.IsVisible = false;
                    InitialLoadingPanelBgBtm.IsVisible = false;
                    this.MainCover.IsVisible = false;
                    InitialLoadingPanel.BackgroundColor = (Color)Application.Current.Resources[Constants.ColorConstants.BackgroundPanelKey];
                    // Desktop-like targets get a fixed height of 600.
                    if (DeviceInfo.Platform == DevicePlatform.UWP || DeviceInfo.Platform == DevicePlatform.Tizen || DeviceInfo.Idiom == DeviceIdiom.Desktop)
                    {
                        InitialLoadingPanel.HeightRequest = 600;
                    }
                    else
                    {
                        if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                        {
                            // Portrait uses the display width converted to device-independent
                            // units, e.g. 1080 px at density 3 gives 360. If that equals the
                            // height in the same units (a square display), it is reduced by
                            // density times 20: 360 - 60 = 300.
                            InitialLoadingPanel.HeightRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                            if (InitialLoadingPanel.HeightRequest == DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density)
                            {
                                InitialLoadingPanel.HeightRequest -= DeviceDisplay.MainDisplayInfo.Density * 20;
                            }
                        }
                        else
                        {
                            // Landscape mirrors the portrait case, using the height and comparing
                            // it against the width.
                            InitialLoadingPanel.HeightRequest = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
                            if (InitialLoadingPanel.HeightRequest == DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density)
                            {
                                InitialLoadingPanel.HeightRequest -= DeviceDisplay.MainDisplayInfo.Density * 20;
                            }
                        }
                    }
                    // Awaited so the loading panel is switched on before details are requested.
                    await LoadingSwitchedOnVisiblePanel(InitialLoadingPanel, 0, 1000);
                    if (!POPUPMODE)
                        this.Popup.Content = new Grid();
                    // `ConfigureAwait(true)` keeps the continuation on the captured UI context.
                    await this.ViewModel.GetDetails().ConfigureAwait(true);
                }
                else
                {
                    await this.ViewModel.RefreshCommand.ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                // The error is logged first, then shown. The OK button falls back to "OK" when no
                // localised text is found.
                await Log.WriteLogAsync(LogFileName, Log.LOG_LEVEL_SEVERE, ex, className: nameof(StampProgramPage), methodName: nameof(OnAppearing));
                await FormsHelper.DisplayCustomAlert("", ex.Message, Constants.LanguageConstants.OKText.GetLocalisedString() ?? "OK");
            }

        }

        /// <summary>
        /// Each row is a grid that places itself in its parent's row via `Row`. It generates one
        /// child per entry in `CircleList`, each built by `loadMilestoneItem`.
        /// </summary>
        private DataTemplate CreateMilestoneRowTemplate(Func<object> loadMilestoneItem)
        {
            return new DataTemplate(() =>
            {
                var rowGrid = new Grid { ColumnSpacing = 10 };
                rowGrid.SetBinding(Grid.RowProperty, nameof(MilestoneRowItem.Row));
                rowGrid.SetBinding(BindableLayout.ItemsSourceProperty, nameof(MilestoneRowItem.CircleList));
                BindableLayout.SetItemTemplate(rowGrid, new DataTemplate(loadMilestoneItem));
                return rowGrid;
            });
        }

    }
}
