/*
 * Tracks which delivery address in the page's list is swiped open. On activation, the page hooks
 * swipe-start and swipe-end handlers onto each swipe container in the list and binds the view
 * model's Title to the residential address picker. The handlers keep the items' IsSwiped flags in
 * step: starting a swipe clears the first item marked IsSwiped, and ending one marks the list's
 * selected item. The subscriptions are tied to the activation scope, so they are disposed when the
 * page deactivates.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.ObjectModel;
using System.Reactive;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.Converters;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using ButtonHorizontalOptions = Xamarin.Forms.LayoutOptions;
using ButtonVerticalOptions = Xamarin.Forms.LayoutOptions;
using Syncfusion.XForms.Buttons;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core;
using FFImageLoading.Forms;
using AImage = Xamarin.Forms.Image;
using ReactiveUI;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDeliveryAddressPage : BaseContentPage<SelectDeliveryAddressViewModel>
    {
        public SelectDeliveryAddressPage()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // WhenAnyValue emits the current value at once and again on each change, so
                // registration runs on activation and whenever the flag changes.
                ViewModel.WhenAnyValue(x => x.IsAddressesInitiated).Subscribe((e) =>
                {
                    registerSwipe();
                }).DisposeWith(disposable);

                this.OneWayBind(ViewModel, vm => vm.Title, c => c.ResidentialAddressPicker.Title)
                   .DisposeWith(disposable);
            });

        }

        /// <summary>
        /// Bindings set by property name resolve against each row's BindingContext, here a
        /// DeliveryAddressItemViewModel, showing company above the full address.
        /// </summary>
        private View CreateDeliveryAddressItemContent()
        {
            var companyLabel = new Label();
            companyLabel.SetBinding(Label.TextProperty, nameof(DeliveryAddressItemViewModel.Company));

            var fullAddressLabel = new Label();
            fullAddressLabel.SetBinding(Label.TextProperty, nameof(DeliveryAddressItemViewModel.FullAddressString));

            return new StackLayout
            {
                Children =
                {
                    companyLabel,
                    fullAddressLabel
                }
            };
        }

        private void registerSwipe()
        {
            // If the list has no swipe containers yet, nothing is attached until the next
            // emission.
            if (DeliveryAddressListView.ChildrenOfType<SfSwipeContainerView>().Any())
            {
                foreach (var _item in DeliveryAddressListView.ChildrenOfType<SfSwipeContainerView>())
                {
                    _item.OnSwipeEnded += SwipView_OnSwipeEnded;
                    _item.OnSwipeStarted += OnSwipeStarted;
                }
            }
        }

        private void OnSwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // Only the first item marked IsSwiped is reset.
            var _itemOpened = ViewModel.DeliveryAddressItems.Where(x => x.IsSwiped == true).FirstOrDefault();
            if (_itemOpened != null)
            {
                _itemOpened.IsSwiped = false;
            }
        }

        private void SwipView_OnSwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            // The item comes from SelectedItem, not from the event args, so if nothing is
            // selected, no item is marked.
            var _item = DeliveryAddressListView.SelectedItem as DeliveryAddressItemViewModel;
            if (_item != null)
            {
                _item.IsSwiped = true;
            }
        }
    }
}
