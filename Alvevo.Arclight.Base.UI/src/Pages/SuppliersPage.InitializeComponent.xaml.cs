/*
 * Builds the suppliers page in code. It sets up a top bar and a menu, both bound to the view
 * model, and a two-column supplier list with pull-to-refresh, item and header templates. It also
 * adds a busy bar and an update prompt overlay that starts hidden.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Behaviors;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.ThemeThumbs;

using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPullToRefresh.XForms;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class SuppliersPage : BaseContentPage<SuppliersViewModel>
    {
        public SuppliersPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each template loader receives its parentValues only after its DataTemplate exists,
        /// because that template is itself one of the values.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(TitleProperty, nameof(ViewModel.Title));
            HideBackButton = true;
            IsMenuButtonVisible = true;
            SetBinding(IsMenuVisibleProperty, nameof(ViewModel.IsMenuVisible));

            SetValue(IsTopBarVisibleProperty, true);

            SetValue(NavigationPage.HasNavigationBarProperty, false);
            SetBinding(ShowMenuCommandProperty, nameof(ViewModel.ShowMenuCommand));

            #region TopBarTemplate
            var titleLabel = new Label
            {
                AutomationId = "titleSuppliersPage",
                Style = (Style)Application.Current.Resources["HeaderTitleLeft"],
            };
            titleLabel.SetBinding(Label.TextProperty, new Binding(nameof(ViewModel.Title), BindingMode.Default, Application.Current.Resources["UppercaseConverter"] as IValueConverter));

            var signOutButton = new SfButton
            {
                AutomationId = "btnSignOut",
                FontFamily = (string)Application.Current.Resources["FontArclight"],
                FontSize = (double)Application.Current.Resources["FontArclightSize"],
                Style = (Style)Application.Current.Resources["HeaderButtonRight"],
                Text = "\ue80d"
            };
            Grid.SetColumn(signOutButton, 2);
            signOutButton.SetBinding(SfButton.CommandProperty, new Binding(nameof(ViewModel.SignOutCommand), BindingMode.OneTime));

            var forceUpdatePanelBgTopBar = new StackLayout
            {
                Margin = new Thickness(-40, -4),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["StackLayoutFAB"],
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            Grid.SetColumnSpan(forceUpdatePanelBgTopBar, 3);

            var topBar = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto } },
                RowSpacing = 0,
                Children =
                {
                    titleLabel,
                    signOutButton,
                    forceUpdatePanelBgTopBar
                }
            };
            topBar.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

            SetValue(TopBarContentProperty, topBar);
            #endregion

            #region menu template
            var clearCacheTapGestureRecognizer = new TapGestureRecognizer();
            clearCacheTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ViewModel.ClearCacheCommand));

            var menuTemplate = new StackLayout()
            {
                Spacing = 8,
                Children =
                {
                    new StackLayout
                    {
                        Padding = new Thickness(0,8),

                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            new Label
                            {
                                Style = (Style)Application.Current.Resources["LabelMenuIcon"],
                                Text = "\ue855",
                            },
                            new Label
                            {
                                Style = (Style)Application.Current.Resources["LabelMenuText"],
                                Text = (string)new TranslateExtension { Text = "ClearCache" }.ProvideValue(null),
                            },
                        },
                        GestureRecognizers =
                        {
                            clearCacheTapGestureRecognizer
                        }
                    }
                },
            };
            menuTemplate.SetBinding(BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            SetValue(MenuContentProperty, menuTemplate);
            #endregion

            var supplierTemplateLoader = new pa { root = this };
            var suppliersListTemplate = new DataTemplate(supplierTemplateLoader.LoadDataTemplate);
            supplierTemplateLoader.parentValues = new object[] { suppliersListTemplate, this };

            Resources.Add("supplierTempate", suppliersListTemplate);

            var suppliersList = new SfListView
            {
                Padding = new Thickness(8, 0),
                AutoFitMode = AutoFitMode.Height,
                AutomationId = "listViewSuppliersList",
                IsStickyHeader = true,
                ItemTemplate = suppliersListTemplate,
                SelectionBackgroundColor = Color.Transparent,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None,
                LayoutManager = new GridLayout
                {
                    SpanCount = 2,
                },
                Behaviors = { new SfListViewAnimationBehavior() }
            };
            suppliersList.SetBinding(SfListView.ItemsSourceProperty, nameof(ViewModel.Suppliers));
            suppliersList.SetBinding(SfListView.TapCommandProperty, new Binding(nameof(ViewModel.SelectSupplierCommand), BindingMode.OneTime));

            var pullToRefresh = new SfPullToRefresh
            {
                PullableContent = suppliersList,
            };
            pullToRefresh.SetBinding(SfPullToRefresh.IsRefreshingProperty, nameof(ViewModel.IsRefreshing));
            pullToRefresh.SetBinding(SfPullToRefresh.RefreshCommandProperty, new Binding(nameof(ViewModel.ReloadCommand), BindingMode.OneTime));

            var busyProgressBar = new SfLinearProgressBar();
            busyProgressBar.SetBinding(IsVisibleProperty, nameof(ViewModel.IsBusy));

            var forceUpdatePanelBg = new StackLayout
            {
                Padding = new Thickness(0),
                IsVisible = false,
                Style = (Style)Application.Current.Resources["StackLayoutFAB"],
            };

            var minimumVersionLabel = new Label
            {
                FontSize = 16,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)Application.Current.Resources["LabelMain"],
                TextColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                VerticalTextAlignment = TextAlignment.Center
            };
            minimumVersionLabel.SetBinding(Label.TextProperty, nameof(ViewModel.MinimumSupportedAppVersion));

            var updateButton = new SfButton
            {
                Margin = new Thickness(0, 0, 0, 4),
                Padding = new Thickness(12),
                BackgroundColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                CornerRadius = new Thickness(30),
                FontSize = 14,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["PopupButtonInvertedStyle"],
                Text = "Update",
                TextColor = Color.White,
            };
            updateButton.SetBinding(SfButton.CommandProperty, nameof(ViewModel.LaunchAppStoreCommand));

            var updatePromptFrame = new SfBorder
            {
                Padding = new Thickness(12),
                BorderColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                BorderWidth = 1,
                CornerRadius = new Thickness(30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["SFBorderRoundedCorner"],
                Content = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style)Application.Current.Resources["LabelMain"],
                    Text = "Later",
                    TextColor = (Color)Application.Current.Resources["DarkSuccessColor"],
                }
            };
            var updatePromptFrameTapGestureRecognizer = new TapGestureRecognizer();
            updatePromptFrameTapGestureRecognizer.Tapped += ToggleUpdatePromptVisibility;
            updatePromptFrame.GestureRecognizers.Add(updatePromptFrameTapGestureRecognizer);

            var currentVersionSpan = new Span();
            currentVersionSpan.SetBinding(Span.TextProperty, nameof(ViewModel.CurrentAppVersion));

            var forceUpdatePanel = new StackLayout
            {
                Margin = new Thickness(16),
                Padding = new Thickness(0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    new SfBorder
                    {
                        Padding = new Thickness(0),
                        CornerRadius = new Thickness(16),
                        Style = (Style)Application.Current.Resources["SFBorderFAB"],
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Content = new StackLayout
                        {
                            Padding = (Thickness)Application.Current.Resources["SpacingSize"],
                            Children =
                            {
                                new ForceUpdateView(),
                                new StackLayout
                                {
                                    Margin = new Thickness(0, 16, 0, 28),
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 0,
                                            VerticalOptions = LayoutOptions.Center,
                                            Children =
                                            {
                                                new Label
                                                {
                                                    FontSize = 20,
                                                    Style = (Style)Application.Current.Resources["LabelMain"],
                                                    Text = "Latest Version",
                                                    VerticalTextAlignment = TextAlignment.Center
                                                },
                                                minimumVersionLabel,
                                            }
                                        },
                                        new Label
                                        {
                                            FontSize = 16,
                                            LineHeight = 1.2,
                                            Style = (Style)Application.Current.Resources["LabelSecondary"],
                                            Text = "For more features and a better user experience, please update this app."
                                        },
                                    }
                                },
                                updateButton,
                                updatePromptFrame,
                                new Label
                                {
                                    Margin = new Thickness(0, 8),
                                    FontSize = 14,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    Opacity = 0.6,
                                    Style = (Style)Application.Current.Resources["LabelSecondary"],
                                    FormattedText = new FormattedString
                                    {
                                        Spans =
                                        {
                                            new Span { Text = "Current Version: " },
                                            currentVersionSpan,
                                        }
                                    }
                                },
                            }
                        }
                    }
                }
            };

            var contentGrid = new Grid
            {
                BackgroundColor = new Color(0.9490196108818054, 0.9490196108818054, 0.9490196108818054),
                RowSpacing = 0,
                Children =
                {
                    pullToRefresh,
                    busyProgressBar,
                    forceUpdatePanelBg,
                    forceUpdatePanel
                }
            };

            var headerTemplateLoader = new pb { root = this };
            var headerContent = new DataTemplate(headerTemplateLoader.LoadDataTemplate);
            headerTemplateLoader.parentValues = new object[] { headerContent, suppliersList, pullToRefresh, contentGrid, this };
            suppliersList.HeaderTemplate = headerContent;

            This = this;
            ForceUpdatePanelBgTopBar = forceUpdatePanelBgTopBar;
            menuStack = menuTemplate;
            suppliersListView = suppliersList;
            ForceUpdatePanelBg = forceUpdatePanelBg;
            ForceUpdatePanel = forceUpdatePanel;

            Content = contentGrid;
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Runs the same command that the menu's clear-cache tap is bound to.
            ViewModel.ClearCacheCommand.Execute(null);
        }

        private void ToggleUpdatePromptVisibility(object sender, System.EventArgs e)
        {
        }
    }
}
