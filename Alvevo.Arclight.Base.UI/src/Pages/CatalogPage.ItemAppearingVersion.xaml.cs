/*
 * Keeps the catalog page's title and header in step with its view model and asks for more items as
 * list rows come into view. When a view model is bound, one subscription re-runs OnTitleChanged
 * whenever any of four view model properties changes. The list's ItemAppearing handler runs the
 * load-more command. OnTitleChanged then lays out the title by device idiom.
 */
using System;
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.Infrastructure.Extensions;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Infrastructure;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CatalogPage : BaseContentPage<CatalogViewModel>
    {  
        public CatalogPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.ViewModel is null)
            {
                return;
            }

            // WhenAnyValue emits the current values on subscribing, so the title is set at once,
            // not only after a later change.
            this.ViewModel.WhenAnyValue(e => e.Parent, e => e.IsSelectionMode, e => e.AllSelected, e => e.HeaderTextColor)
                         .Subscribe(_ =>
                         {
                             this.OnTitleChanged();
                         })
                         .DisposeWith(this.disposables);

            this.catalog_list.ItemAppearing += catalog_list_ItemAppearing;

        }


        private void catalog_list_ItemAppearing(object sender, Syncfusion.ListView.XForms.ItemAppearingEventArgs e)
        {
            // Skipping while a load runs or after the data ends keeps each appearing row from
            // starting another fetch.
            if (!this.ViewModel.NoMoreDataAvailable &&
                !this.ViewModel.IsLoading)
            {
                // A ReactiveCommand does no work until its Execute observable is subscribed, hence
                // the empty Subscribe.
                this.ViewModel.LoadMoreItemsCommand.Execute().Subscribe();
            }
        }

        protected override void OnTitleChanged()
        {
            base.OnTitleChanged();

            switch (Device.Idiom)
            {
                case TargetIdiom.Phone:
                    switch (this.ViewModel.IsDisplayingListForTradeInEligibilityCheck)
                    {
                        case false:
                            this.Title = this.ViewModel.IsSelectionMode
                              ? this.ViewModel.AllSelected
                                    ? Labels.CATALOG_DESELECT_ALL
                                    : Labels.CATALOG_SELECT_ALL
                              : Labels.CATALOG;
                            break;

                        case true:
                            // A dynamic resource keeps the title following that resource key if it
                            // is replaced later.
                            this.SetDynamicResource(TitleProperty, "CatalogHeaderTextResource");
                            break;
                        default:
                            break;
                    }

                    // Any value other than "Green" or "Red" leaves the label's current colour
                    // unchanged.
                    switch (this.ViewModel.HeaderTextColor)
                    {
                        case "Green":
                            this.HeaderLabel.TextColor = Color.Green;
                            break;
                        case "Red":
                            this.HeaderLabel.TextColor = Color.Red;
                            break;
                    }

                    this.HeaderLabel.BackgroundColor = (Color) Application.Current.Resources["WhiteBgToDarkPrimary"];
                    this.HeaderLabel.IsVisible = this.ViewModel.IsDisplayingListForTradeInEligibilityCheck;

                    break;
                case TargetIdiom.Tablet:
                    // Null removes the custom title view so the standard title shows again outside
                    // selection mode.
                    this.TitleView = this.ViewModel.IsSelectionMode
                        ? this.CreateTitleViewForSelectionMode()
                        : null;
                    break;
                // Other idioms get only the base behaviour.
                default:
                    break;
            }
        }
    }
}
