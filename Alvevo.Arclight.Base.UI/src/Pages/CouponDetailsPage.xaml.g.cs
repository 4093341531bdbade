#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
namespace Alvevo.Arclight.Base.UI.Pages {
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using ReactiveUI;
    using ReactiveUI.XamForms;
    using System.Windows.Input;
    using Essential.Localization.Interface;
    using Alvevo.Adapter.Checkout.Order.Model;
    using Alvevo.Adapter.Checkout.Payment.Model;
    using Alvevo.Adapter.Logger;
    using Alvevo.Arclight.Base.UI.Services;
    using Alvevo.Arclight.Base.UI.Extensions;
    using Alvevo.Arclight.Base.UI.Helpers;
    using Alvevo.SharedLibrary.Model.Order;
    using Alvevo.Arclight.Base.Core.Converters;
    using Xamarin.Essentials;
    using Alvevo.Arclight.Base.UI.ImageLoaderHelper;
    using Alvevo.SharedLibrary.Model.Implementation.CouponManagement;
    using Humanizer;
    using Arclight.Base.UI.Themes;
    using Alvevo.Arclight.Base.UI.Services.Implementation.ImageProvider;
    using System.Windows.Input;
    using System.Windows.Input;
    using System.Windows.Input;
    using Alvevo.SharedLibrary.Model.Response.Coupon;
    using Alvevo.Adapter.DependencyContracts;
    using System;
    using Alvevo.Arclight.Base.Core.Converters;
    using Alvevo.Arclight.Base.UI.Converters;
    using Alvevo.Arclight.Base.UI.CustomControl.Button;
    using Alvevo.Arclight.Base.UI.CustomControl.CustomImage;
    using Alvevo.Arclight.Base.UI.CustomControl.Label;
    using Alvevo.Arclight.Base.UI.CustomControl.ListView;
    using Alvevo.Arclight.Base.UI.CustomControl.ManualStackView;
    using Alvevo.Arclight.Base.UI.CustomControl.Map;
    using Alvevo.Arclight.Base.UI.CustomControl.SignaturePad;
    using Alvevo.Arclight.Base.UI.CustomControl.StackView;
    using Alvevo.Arclight.Base.UI.CustomControl.StackView.Popup;
    using Alvevo.Arclight.Base.UI.CustomControl.Stepper;
    using Alvevo.Arclight.Base.UI.CustomControl.Switch;
    using Alvevo.Arclight.Base.UI.CustomControl.TabBar;
    using Alvevo.Arclight.Base.UI.EnumHelper;
    using Alvevo.Arclight.Base.UI.ImageLoaderHelper;
    using Alvevo.Arclight.Base.UI.Services;
    using Alvevo.SharedLibrary.Model.Image;
    using Analytics;
    using FFImageLoading.Forms;
    using MvvmCross;
    using MvvmCross.Forms.Presenters.Attributes;
    using MvvmCross.Logging;
    using MvvmCross.ViewModels;
    using Newtonsoft.Json;
    using Plugin.Media;
    using Syncfusion.SfListView.XForms;
    using Syncfusion.XForms.ComboBox;
    using Xamarin.CommunityToolkit.Effects;
    using Xamarin.CommunityToolkit.UI.Views;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using ZXing.Common;
    using ZXing.Mobile;
    
    
    public partial class CouponDetailsPage : BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel> {
        
        private void OnRedeemCouponPopupVisibleChanged() {
            RedeemCouponPopup(((BaseCouponViewModel)base.ViewModel).IsRedeemCouponPopupVisible);
        }
        
        private void OnRedeemCouponFailPopupVisibleChanged() {
            ShowFailPopup(((BaseCouponViewModel)base.ViewModel).IsRedeemCouponFailPopupVisible);
        }
        
        private void OnCouponPopupVisibleChanged() {
            ShowPopupBackground(((BaseCouponViewModel)base.ViewModel).IsCouponPopupVisible);
        }
        
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(CouponDetailsPage));
            this.This = ((BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel>)(this.FindByName("This")));
            this.InitialLoadingPanelBgTopBar = ((Xamarin.Forms.StackLayout)(this.FindByName("InitialLoadingPanelBgTopBar")));
            this.barcodeEncoding = ((ZXing.Common.EncodingOptions)(this.FindByName("barcodeEncoding")));
            this.InitialLoadingPanelBg = ((Xamarin.Forms.StackLayout)(this.FindByName("InitialLoadingPanelBg")));
            this.InitialLoadingPanel = ((Xamarin.Forms.StackLayout)(this.FindByName("InitialLoadingPanel")));
            this.InitialLoadingPanelSuccess = ((Xamarin.Forms.StackLayout)(this.FindByName("InitialLoadingPanelSuccess")));
            this.InitialLoadingPanelBgBtm = ((Xamarin.Forms.StackLayout)(this.FindByName("InitialLoadingPanelBgBtm")));
        }
        
        private static System.ValueTuple<string, bool> GetTitle(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.Title, true);
            }
            else {
                return default;
            }
        }
        
        private static object TitleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsMenuVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(((Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel)(s)).IsMenuVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsMenuVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                ((Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel)(s)).IsMenuVisible = i;
                return;
            }
        }
        
        private static object IsMenuVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(((Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel)(s)).IsPopupVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                ((Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel)(s)).IsPopupVisible = i;
                return;
            }
        }
        
        private static object IsPopupVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<System.Windows.Input.ICommand, bool> GetShowMenuCommand(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<System.Windows.Input.ICommand, bool>(((Alvevo.Arclight.Base.Core.ViewModels.BaseViewModel)(s)).ShowMenuCommand, true);
            }
            else {
                return default;
            }
        }
        
        private static object ShowMenuCommandSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetTitle2(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.Title, true);
            }
            else {
                return default;
            }
        }
        
        private static object Title2Source(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsCouponPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsCouponPopupVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static object IsCouponPopupVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetBannerImageUrl(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.BannerImageUrl, true);
            }
            else {
                return default;
            }
        }
        
        private static object BannerImageUrlSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetDateRangeText(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.DateRangeText, true);
            }
            else {
                return default;
            }
        }
        
        private static object DateRangeTextSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetCode(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.Code, true);
            }
            else {
                return default;
            }
        }
        
        private static object CodeSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetTitle3(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.Title, true);
            }
            else {
                return default;
            }
        }
        
        private static object Title3Source(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetPointsText(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.PointsText, true);
            }
            else {
                return default;
            }
        }
        
        private static object PointsTextSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetMinimumSpendingText(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.MinimumSpendingText, true);
            }
            else {
                return default;
            }
        }
        
        private static object MinimumSpendingTextSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsCappedAtVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsCappedAtVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static object IsCappedAtVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetCappedAtText(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.CappedAtText, true);
            }
            else {
                return default;
            }
        }
        
        private static object CappedAtTextSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<int, bool> GetVisibleHeaderCount(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<int, bool>(s.VisibleHeaderCount, true);
            }
            else {
                return default;
            }
        }
        
        private static object VisibleHeaderCountSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsQrTabVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsQrTabVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsQrTabVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                s.IsQrTabVisible = i;
                return;
            }
        }
        
        private static object IsQrTabVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsGenerateQrButtonVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsGenerateQrButtonVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static object IsGenerateQrButtonVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsGenerateQrButtonVisible2(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsGenerateQrButtonVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static object IsGenerateQrButtonVisible2Source(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetGenerateQrText(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.GenerateQrText, true);
            }
            else {
                return default;
            }
        }
        
        private static object GenerateQrTextSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsQrCodeVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsQrCodeVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsQrCodeVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                s.IsQrCodeVisible = i;
                return;
            }
        }
        
        private static object IsQrCodeVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetBarcodeValue(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.BarcodeValue, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetBarcodeValue(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, string i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                s.BarcodeValue = i;
                return;
            }
        }
        
        private static object BarcodeValueSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<int, bool> GetBarcodeWidth(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<int, bool>(s.BarcodeWidth, true);
            }
            else {
                return default;
            }
        }
        
        private static object BarcodeWidthSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<int, bool> GetBarcodeWidth2(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<int, bool>(s.BarcodeWidth, true);
            }
            else {
                return default;
            }
        }
        
        private static object BarcodeWidth2Source(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsQrCodeVisible2(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsQrCodeVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsQrCodeVisible2(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                s.IsQrCodeVisible = i;
                return;
            }
        }
        
        private static object IsQrCodeVisible2Source(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsDescriptionVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsDescriptionVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsDescriptionVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                s.IsDescriptionVisible = i;
                return;
            }
        }
        
        private static object IsDescriptionVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetDescription(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.Description, true);
            }
            else {
                return default;
            }
        }
        
        private static object DescriptionSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsCouponPopupVisible2(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsCouponPopupVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static object IsCouponPopupVisible2Source(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsRedeemCouponPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(((BaseCouponViewModel)(s)).IsRedeemCouponPopupVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsRedeemCouponPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                ((BaseCouponViewModel)(s)).IsRedeemCouponPopupVisible = i;
                return;
            }
        }
        
        private static object IsRedeemCouponPopupVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetPointsText2(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.PointsText, true);
            }
            else {
                return default;
            }
        }
        
        private static object PointsText2Source(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<System.Windows.Input.ICommand, bool> GetCancelRedeemCouponCommand(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<System.Windows.Input.ICommand, bool>(s.CancelRedeemCouponCommand, true);
            }
            else {
                return default;
            }
        }
        
        private static object CancelRedeemCouponCommandSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<System.Windows.Input.ICommand, bool> GetRedeemCouponCommand(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<System.Windows.Input.ICommand, bool>(((BaseCouponViewModel)(s)).RedeemCouponCommand, true);
            }
            else {
                return default;
            }
        }
        
        private static object RedeemCouponCommandSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsRedeemCouponSuccessMessageVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(((BaseCouponViewModel)(s)).IsRedeemCouponSuccessMessageVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsRedeemCouponSuccessMessageVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                ((BaseCouponViewModel)(s)).IsRedeemCouponSuccessMessageVisible = i;
                return;
            }
        }
        
        private static object IsRedeemCouponSuccessMessageVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<Xamarin.Forms.Command, bool> GetCloseSuccessfulRedeemingPopupCommand(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<Xamarin.Forms.Command, bool>(s.CloseSuccessfulRedeemingPopupCommand, true);
            }
            else {
                return default;
            }
        }
        
        private static object CloseSuccessfulRedeemingPopupCommandSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsUsingCouponPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(s.IsUsingCouponPopupVisible, true);
            }
            else {
                return default;
            }
        }
        
        private static void SetIsUsingCouponPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e, bool i) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                s.IsUsingCouponPopupVisible = i;
                return;
            }
        }
        
        private static object IsUsingCouponPopupVisibleSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<string, bool> GetCouponName(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<string, bool>(s.CouponName, true);
            }
            else {
                return default;
            }
        }
        
        private static object CouponNameSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<Xamarin.Forms.Command, bool> GetGoToMyRewardPageCommand(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<Xamarin.Forms.Command, bool>(s.GoToMyRewardPageCommand, true);
            }
            else {
                return default;
            }
        }
        
        private static object GoToMyRewardPageCommandSource(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            return e;
        }
        
        private static System.ValueTuple<bool, bool> GetIsRedeemCouponFailPopupVisible(Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel e) {
            Alvevo.Arclight.Base.Core.ViewModels.CouponDetailsViewModel s = e;
            if ((object)e != null) {
                return new System.ValueTuple<bool, bool>(((BaseCouponViewModel)(s)).IsRedeemCouponFailPopupVisible, true);
            }
            else {
                return default;
            }
        }
    }
}
