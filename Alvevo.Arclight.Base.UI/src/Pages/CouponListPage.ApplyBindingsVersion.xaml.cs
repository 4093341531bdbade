/*
 * Drives the coupon list page. The constructor sets the analytics screen name, builds the XAML and
 * binds the title, search text, filtered coupon list and cancel-redeem button to the view model.
 * Each time the page appears, if the coupon system is enabled and a user is logged in, it fills in
 * the profile name and point balance, asks the view model to refresh, and decides whether to show
 * an expiring-points notice. That notice appears only when the balance is known and not positive
 * and expiring coupons exist, and it shows the earliest expiry date with the points expiring then.
 */
using Alvevo.Arclight.Base.APIs;
using Alvevo.Arclight.Base.Core;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.HelperClasses;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Presentation.Dialog;
using Alvevo.Arclight.Base.Core.Presentation.Presenter;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Controls;
using System;
using Essential.Abstractions;
using MvvmCross;
using System.Linq;
using System.Security.Policy;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Alvevo.SharedLibrary.Helpers.TapGestureHelperExtension;
using static Alvevo.Arclight.Base.Core.Const.LocalAnalyticsEvents;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class CouponListPage : BaseContentPage<CouponListViewModel>
    {
        public CouponListPage()
        {
            TrackGABasePageScreenViewName = nameof(CouponListPage);

            InitializeComponent();
            // Must run after InitializeComponent, because the named controls used in the bindings
            // are created there.
            ApplyBindings();
        }
        #region Bindings
        private void ApplyBindings()
        {
            SetBinding(TitleProperty, nameof(CouponListViewModel.Title));
            // Two-way, so typing in the entry writes SearchTextForUi back to the view model.
            searchEntry.SetBinding(Entry.TextProperty, nameof(CouponListViewModel.SearchTextForUi), BindingMode.TwoWay);
            couponListView.SetBinding(SfListView.ItemsSourceProperty, nameof(CouponListViewModel.FilteredCoupons), BindingMode.TwoWay);
            btCancelRedeem.SetBinding(SfButton.CommandProperty, nameof(CouponListViewModel.ClosePopupCommand));
        }
        #endregion
        #region Event Handlers
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The header height is stored once and kept on later appearances.
            if (Compatibility.NavigationBarFlag == null)
                Compatibility.NavigationBarFlag = CompatibilityHeaderHelper.HeaderHeight;

            if (BaseApp != null && ViewModel != null && BaseApp.AppGlobalData != null && BaseApp.AppGlobalData.BasicConfigDo != null && BaseApp.AppGlobalData.BasicConfigDo.EnableCouponSystem == 1)
            {
                if (BaseApp.AppGlobalData.LoginDo != null)
                {
                    ViewModel.UserSettingsText = "myprofile";
                    ViewModel.ProfileText = BaseApp.AppGlobalData.LoginDo.FirstName + " " + BaseApp.AppGlobalData.LoginDo.LastName;

                    // A missing balance shows as "0"; otherwise the format groups thousands and
                    // keeps up to two decimals, so 1234.5 becomes "1,234.5".
                    string couponPoint = BaseApp.AppGlobalData.LoginDo.CouponPoint == null ? "0" : BaseApp.AppGlobalData.LoginDo.CouponPoint.ToString("#,0.##");

                    ViewModel.ConsumerPointText = $"{couponPoint} {BaseApp.AppGlobalData.PointName}";

                    // The refresh is skipped for a destroyed view model, and any exception it
                    // throws is discarded, so the expiring-points logic below still runs.
                    if (ViewModel.State != Core.Enums.LifecycleState.Destroyed)
                    {
                        try
                        {
                            ViewModel.OnPageAppearingCommand(false);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The notice is hidden when the balance is unknown or positive, or when there
                    // are no expiring coupons.
                    if (BaseApp.AppGlobalData.LoginDo.CouponPoint == null || BaseApp.AppGlobalData.LoginDo.CouponPoint > 0 || BaseApp.AppGlobalData.LoginDo.ListOfExpiringWebCoupon == null || BaseApp.AppGlobalData.LoginDo.ListOfExpiringWebCoupon.Count() <= 0)
                        ViewModel.IsExpiringInfoVisible = false;
                    else
                    {
                        ViewModel.IsExpiringInfoVisible = true;

                        // Sorted ascending, so the first element is the coupon that expires
                        // soonest; the query is evaluated again at each Count and ToList below.
                        var couponList = BaseApp.AppGlobalData.LoginDo.ListOfExpiringWebCoupon.OrderBy(x => x.ExpiredDate);
                        var couponObj = couponList.First();

                        int count = 1;
                        // Counts the coupons whose expiry display text matches the earliest one,
                        // so dates are compared as text.
                        if (couponList.Count() > 1)
                            count = couponList.Where(x => x.ExpiredDateTxt == couponObj.ExpiredDateTxt).ToList().Count;

                        if (count > 1)
                        {
                            var tempList = couponList.Where(x => x.ExpiredDateTxt == couponObj.ExpiredDateTxt).ToList();
                            // Checks whether every coupon on that date has the same CouponTypeId,
                            // which decides whether Point or CouponPoint is summed.
                            string couponTypeId = tempList.First().CouponTypeId; bool isTypIdEqual = true;
                            foreach (var item in tempList)
                            {
                                if (!couponTypeId.Equals(item.CouponTypeId))
                                {
                                    isTypIdEqual = false;
                                    break;
                                }
                            }

                            int point = 0;
                            if (isTypIdEqual)
                            {
                                // Sums the first count entries of the sorted list, which are taken
                                // to be the same-date coupons; for example, two same-type coupons
                                // on the earliest date with Point 10 and 20 give "30" followed by
                                // the point name.
                                for (int i = 0; i < count; i++)
                                {
                                    point = point + couponList.ToList()[i].Point;
                                }
                            }
                            else
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    point = point + couponList.ToList()[i].CouponPoint;
                                }
                            }

                            ViewModel.ExpiringText = $"Expiring Point";
                            ViewModel.ExpiringDateText = $"{couponObj.ExpiredDateTxt}";
                            ViewModel.ExpiringPointText = $"{point} {BaseApp.AppGlobalData.PointName}";
                        }
                        else
                        {
                            // With one coupon on the earliest date, its own CouponPoint is shown.
                            ViewModel.ExpiringText = $"Expiring Point";
                            ViewModel.ExpiringDateText = $"{couponObj.ExpiredDateTxt}";
                            ViewModel.ExpiringPointText = $"{couponObj.CouponPoint} {BaseApp.AppGlobalData.PointName}";
                        }
                    }
                }
            }
        }
        #endregion
    }
}
