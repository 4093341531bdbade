/*
 * Drives the item details page: it mirrors selected page view model properties onto the current
 * item view model and switches the page between read and write presentation. For optional-field
 * visibility and split count, the code records ScrollY as a fraction of the content height,
 * applies the change, then scrolls back to the same fraction. OnAppearing picks read or write mode
 * from ItemDetailsPageState. Both modes first detach list handlers from BreakdownsCollectionView
 * and the details view, then run per-page-type work. On PO receiving pages, quantity edits from
 * the numeric controls are copied into ProductQuantity. Small static factories supply the bindings
 * and the attachment item template.
 */
using Alvevo.Arclight.Base.Core.Interfaces;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Renderers;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Utils;
using Xamarin.Essentials;
using Syncfusion.XForms.Buttons;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.UI.Views;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        /// <summary>
        /// InitializeComponent runs first, so the renderer is handed a page whose XAML-named
        /// controls already exist.
        /// </summary>
        public ItemDetailsPage()
        {
            InitializeComponent();
            _renderer = new Renderer();
            _renderer.RenderItemDetailsPage(this, Config.App);
        }

        /// <summary>
        /// The base handler runs before anything else. Nothing is mirrored while there is no
        /// ItemView or while the view model is busy, so changes raised during loading are ignored.
        /// </summary>
        protected override void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.ViewModelPropertyChanged(sender, e);

            if (ViewModel.ItemView == null || ViewModel.IsBusy)
            {
                return;
            }

            double lastScrollRatio;
            switch (e.PropertyName)
            {
                case nameof(ViewModel.ItemViewModel):
                    BindItemViewModel(ViewModel.ItemViewModel);
                    break;
                // The null check means that if resetting the property raises this notification
                // again, the second pass does nothing.
                case nameof(ViewModel.OpenAttachmentFileViewModel):
                    if (ViewModel.OpenAttachmentFileViewModel != null)
                    {
                        ViewModel.OpenAttachmentFileViewModel = null;
                    }
                    break;
                case nameof(ViewModel.IsAnyOptionalFieldsVisible):
                    // When the item view model already matches, the method returns early, skipping
                    // the scroll save and restore.
                    if (ViewModel.ItemViewModel.IsAnyOptionalFieldVisible == ViewModel.IsAnyOptionalFieldsVisible)
                    {
                        return;
                    }

                    // On PO receiving pages, the change applies only while
                    // BreakdownsCollectionView is hidden. With exactly one transaction, optional
                    // fields are forced hidden whatever the page flag says.
                    if (ViewModel.ItemViewModel.PageType == PageType.POReceiving)
                    {
                        if (!BreakdownsCollectionView.IsVisible)
                        {
                            if (ViewModel.ItemViewModel.Transactions.Count == 1)
                            {
                                ViewModel.ItemViewModel.IsAnyOptionalFieldVisible = false;
                            }
                            else
                            {
                                // Example: ScrollY 300 with content height 1200 gives 0.25. If
                                // showing the fields grows the content to 1600, the restore
                                // scrolls to 400, keeping the same relative place.
                                lastScrollRatio = ItemDetailsScrollView.ScrollY /
                                                  ItemDetailsScrollView.ContentSize.Height;
                                ViewModel.ItemViewModel.IsAnyOptionalFieldVisible =
                                    ViewModel.IsAnyOptionalFieldsVisible;
                                // The scroll is not awaited in this synchronous handler, and it
                                // jumps without animation.
                                ItemDetailsScrollView.ScrollToAsync(0,
                                    ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                                    false);
                            }
                        }
                    }
                    else if (ViewModel.ItemViewModel.PageType == PageType.Picking)
                    {
                        lastScrollRatio = ItemDetailsScrollView.ScrollY /
                                          ItemDetailsScrollView.ContentSize.Height;
                        ViewModel.ItemViewModel.IsAnyOptionalFieldVisible =
                            ViewModel.IsAnyOptionalFieldsVisible;
                        ItemDetailsScrollView.ScrollToAsync(0,
                            ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                            false);
                    }
                    else
                    {
                        lastScrollRatio = ItemDetailsScrollView.ScrollY /
                                          ItemDetailsScrollView.ContentSize.Height;
                        ViewModel.ItemViewModel.IsAnyOptionalFieldVisible =
                            ViewModel.IsAnyOptionalFieldsVisible;
                        ItemDetailsScrollView.ScrollToAsync(0,
                            ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                            false);
                    }

                    break;
                // Split count is copied only for PO receiving pages with the breakdown list
                // hidden. Other page types ignore the change here.
                case nameof(ViewModel.SplitCount):
                    if (ViewModel.ItemViewModel.PageType == PageType.POReceiving)
                    {
                        if (!BreakdownsCollectionView.IsVisible)
                        {
                            lastScrollRatio = ItemDetailsScrollView.ScrollY /
                                              ItemDetailsScrollView.ContentSize.Height;
                            ViewModel.ItemViewModel.SplitCount = ViewModel.SplitCount;
                            ItemDetailsScrollView.ScrollToAsync(0,
                                ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                                false);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The early return matches the property handler, so no mode is entered before the item
        /// view exists. In view mode, the switch button shows the translated "Edit" label.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ViewModel.ItemView == null || ViewModel.IsBusy)
            {
                return;
            }

            if (ViewModel.ItemDetailsPageState == PageState.ViewMode)
            {
                SwitchEditAddButton.Text = CoreApp.I18Next.Translator["Edit"];
                EnterRead();
            }
            else
            {
                EnterWrite();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Turns off the view model's timer function whenever the page leaves the screen.
            ViewModel.TimerFunctionEnabled = false;
        }

        /// <summary>
        /// This is an async void wrapper for callers that cannot await. Exceptions from
        /// EnterWriteAsync are not returned to the caller.
        /// </summary>
        public async void EnterWrite()
        {
            await EnterWriteAsync(); 
        }

        /// <summary>
        /// Handlers are detached only when a control named BreakdownsCollectionView is found and
        /// ItemView is a BaseDetailsView. Scrolled and ItemBound are removed only while the list is
        /// hidden, but the selection handler is always removed from both objects.
        /// </summary>
        public async Task EnterWriteAsync()
        {
            if (this.FindByName("BreakdownsCollectionView") is ListView listView &&
                ViewModel.ItemView is BaseDetailsView detailsView)
            {
                detailsView.ItemSelectionChanged -= ListView_ItemSelectionChanged;

                if(!BreakdownsCollectionView.IsVisible)
                    BreakdownsCollectionView.Scrolled -= ListView_Scrolled;

                BreakdownsCollectionView.IsNewDetailsPage = true;

                if (!BreakdownsCollectionView.IsVisible)
                    BreakdownsCollectionView.ItemBound -= ListView_ItemBound;

                BreakdownsCollectionView.ItemSelectionChanged -= ListView_ItemSelectionChanged;
         
            }

            // Write work runs only in edit mode. Page types without a case here change nothing.
            if (ViewModel.IsEditMode)
            {

                switch (ViewModel.ItemViewModel.PageType)
                {
                    case PageType.POPutaway:
                        {
                            var lastScrollRatio = ItemDetailsScrollView.ScrollY / ItemDetailsScrollView.ContentSize.Height;
                            ViewModel.ItemViewModel.IsAnyOptionalFieldVisible = ViewModel.IsAnyOptionalFieldsVisible;
                            // Unlike the property handler, this path awaits the scroll, so
                            // EnterWriteAsync completes only after the scroll call completes.
                            await ItemDetailsScrollView.ScrollToAsync(0,
                                ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                                false);
                            break;
                        }
                    case PageType.POReceiving:
                    {
                        // This applies the same PO receiving rule as the property handler: a
                        // hidden breakdown list is required, and a single transaction forces the
                        // fields hidden.
                        if (!BreakdownsCollectionView.IsVisible)
                        {
                                if (ViewModel.ItemViewModel.Transactions.Count == 1)
                                {
                                    ViewModel.ItemViewModel.IsAnyOptionalFieldVisible = false;
                                }
                                else
                                {
                                    var lastScrollRatio =
                                        ItemDetailsScrollView.ScrollY / ItemDetailsScrollView.ContentSize.Height;
                                    ViewModel.ItemViewModel.IsAnyOptionalFieldVisible =
                                        ViewModel.IsAnyOptionalFieldsVisible;
                                    await ItemDetailsScrollView.ScrollToAsync(0,
                                        ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                                        false);
                                }
                            
                        }
                        
                        break;
                    }
                    case PageType.Picking:
                        {
                            var lastScrollRatio = ItemDetailsScrollView.ScrollY / ItemDetailsScrollView.ContentSize.Height;
                            ViewModel.ItemViewModel.IsAnyOptionalFieldVisible = ViewModel.IsAnyOptionalFieldsVisible;
                            await ItemDetailsScrollView.ScrollToAsync(0,
                                ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                                false);
                            break;
                        }
                    // Stock count copies the flag without saving or restoring the scroll position.
                    case PageType.StockCount:
                    {
                        ViewModel.ItemViewModel.IsAnyOptionalFieldVisible = ViewModel.IsAnyOptionalFieldsVisible;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// This is the read-mode counterpart of EnterWrite, with the same fire-and-forget behavior.
        /// </summary>
        public async void EnterRead()
        {
            await EnterReadAsync();
        }

        /// <summary>
        /// Handler detachment is identical to EnterWriteAsync. In view mode, only PO receiving
        /// pages with a hidden breakdown list do further work, copying the split count with the
        /// scroll position kept.
        /// </summary>
        public async Task EnterReadAsync()
        {
            if (this.FindByName("BreakdownsCollectionView") is ListView listView &&
                ViewModel.ItemView is BaseDetailsView detailsView)
            {
                detailsView.ItemSelectionChanged -= ListView_ItemSelectionChanged;

                if (!BreakdownsCollectionView.IsVisible)
                    BreakdownsCollectionView.Scrolled -= ListView_Scrolled;

                BreakdownsCollectionView.IsNewDetailsPage = true;

                if (!BreakdownsCollectionView.IsVisible)
                    BreakdownsCollectionView.ItemBound -= ListView_ItemBound;

                BreakdownsCollectionView.ItemSelectionChanged -= ListView_ItemSelectionChanged;

            }

            if (ViewModel.IsViewMode)
            {
                switch (ViewModel.ItemViewModel.PageType)
                {
                    case PageType.POReceiving:
                    {
                        if (!BreakdownsCollectionView.IsVisible)
                        {
                            var lastScrollRatio = ItemDetailsScrollView.ScrollY / ItemDetailsScrollView.ContentSize.Height;
                            ViewModel.ItemViewModel.SplitCount = ViewModel.SplitCount;
                            await ItemDetailsScrollView.ScrollToAsync(0,
                                ItemDetailsScrollView.ContentSize.Height * lastScrollRatio,
                                false);
                        }

                        break;
                    }
                }
            }
           
        }

        /// <summary>
        /// With BindingContext set to the item view model, the XAML bindings resolve against the
        /// item rather than the page view model.
        /// </summary>
        private void BindItemViewModel(ItemViewModel vm)
        {
            BindingContext = vm;
        }

        /// <summary>
        /// Any size change of the layout sends the scroll view back to the top without animation.
        /// </summary>
        private void RelativeLayout_SizeChanged(object sender, System.EventArgs e)
        {
            ItemDetailsScrollView.ScrollToAsync(0, 0, false);
        }

        /// <summary>
        /// When the sender is the stored control, its value is applied and then both stored fields
        /// are cleared. Later changes from that control then take the ordinary path.
        /// </summary>
        private async void TransactionNumericUpDown_ValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {

            if (_storedControl == sender)
            {
                if (ViewModel.ItemViewModel.PageType == PageType.POReceiving)
                {
                    ((BindableObject)sender).IsEnabled = false;
                    ViewModel.ItemViewModel.ProductQuantity = Convert.ToDecimal(e.Value);
                    ((BindableObject)sender).IsEnabled = true;
                }

                _storedControl = null;
                _storedValue = null;
                return;
            }

            // Any other control applies its value in the same way, but only on PO receiving pages;
            // on other page types this handler changes nothing.
            if (ViewModel.ItemViewModel.PageType == PageType.POReceiving)
            {
                ((BindableObject)sender).IsEnabled = false;
                ViewModel.ItemViewModel.ProductQuantity = Convert.ToDecimal(e.Value);
                ((BindableObject)sender).IsEnabled = true;
            }

           
        }

        /// <summary>
        /// This binds to BundleProductQuantityDetails with the default binding mode.
        /// </summary>
        private static Binding CreateBundleProductQuantityDetailsBinding()
        {
            return new Binding(nameof(BundleProductDetailsItemViewModel.BundleProductQuantityDetails));
        }

        /// <summary>
        /// The binding is two-way, so edits in the bound view flow back into
        /// ProductStockQuantityItemViewModel.
        /// </summary>
        private static Binding CreateBundleProductStockQuantityBinding()
        {
            return new Binding(nameof(BundleProductDetailsItemViewModel.ProductStockQuantityItemViewModel), BindingMode.TwoWay);
        }

        /// <summary>
        /// The template creates a new AttachmentDocumentView for each item. The "." path binds the
        /// view to the item object itself.
        /// </summary>
        private static DataTemplate CreateAttachmentDocumentTemplate()
        {
            return new DataTemplate(() =>
            {
                var attachmentDocumentView = new AttachmentDocumentView();
                attachmentDocumentView.SetBinding(BindingContextProperty, new Binding("."));
                return attachmentDocumentView;
            });
        }
    }
}
