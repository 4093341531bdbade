/*
 * Fetches WordPress orders matching invoice or credit note document numbers, and coupon lists, for
 * a given supplier. Each method gets an endpoint for that supplier from _restConnectivity and runs
 * the call through CallWpEndpointAsync. The code checks every result for null before using it. For
 * coupons, the supplier's cloud settings decide between the redeemed-coupons API reached from the
 * root URL and the V1 coupons endpoint, and both paths end with a non-null list.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.SharedLibrary;
using Microsoft.AppCenter.Crashes;
using MvvmCross;
using PhoneNumbers;
using System;
using System.Threading.Tasks;
using System.Linq;
using Alvevo.Arclight.Base.Core.Models.WordPress.Containers;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.Core.Models.Adapter;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class FetchService : IFetchService
    {
        /// <summary>
        /// All invoice ids go out in one request, but only the first returned order is kept; a null
        /// container, a null order list or an empty list yields null.
        /// </summary>
        public async Task<WpOrder> GetInvoiceOrder(IList<string> invoiceIds, Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var wpOrdersContainer = await CallWpEndpointAsync(async () => await endpoint.GetInvoiceOrderBasedOnDocumentNumber(invoiceIds));
            return wpOrdersContainer?.Orders?.FirstOrDefault();
        }

        /// <summary>
        /// Same pattern as GetInvoiceOrder for a single credit note id: only the first matching
        /// order is returned, else null.
        /// </summary>
        public async Task<WpOrder> GetCreditNoteOrder(string creditNoteId, Supplier supplier)
        {
            var endpoint = _restConnectivity.GetRestServiceV4<IWpRestApiCachedApiV4>(supplier);
            var wpOrdersContainer = await CallWpEndpointAsync(async () => await endpoint.GetCreditNoteOrderBasedOnDocumentNumber(creditNoteId));
            return wpOrdersContainer?.Orders?.FirstOrDefault();
        }

        public async Task<IList<WpCoupon>> GetWpCoupons(Supplier supplier)
        {
            var cloudSettings = await GetCloudSettings(supplier);
            // Only an explicit Enabled == true selects the redeemed-coupon source; a missing
            // Coupon section or false falls back to the V1 list.
            var isApplicableToAlvevoCoupon = cloudSettings.Coupon?.Enabled == true;

            var wpConverter = new WpConsumerCouponToWpCouponAdapter();
            var coupons = new List<WpCoupon>();

            if (isApplicableToAlvevoCoupon)
            {
                var restServiceEndpointAlvevo = _restConnectivity.GetRestServiceFromRootUrl<IWpRestApiCouponsV1>(supplier);

                // The request size comes from ConstantValues.PageSizeForRedeeemedCoupons; each
                // returned entry wraps its coupon, which the adapter converts into a WpCoupon.
                var consumerCoupons = await CallWpEndpointAsync(async () => await restServiceEndpointAlvevo.GetRedeemedCoupons(ConstantValues.PageSizeForRedeeemedCoupons));
                // A null result from the endpoint call is skipped, leaving the list empty.
                if (consumerCoupons != null)
                {
                    foreach (var consumerCoupon in consumerCoupons)
                    {
                        coupons.Add(wpConverter.ConvertTo(consumerCoupon.Coupon));
                    }
                }
            }
            else
            {
                var restServiceEndpoint = _restConnectivity.GetRestServiceV1<IWpRestApiCouponsV1>(supplier);
                // The whole list is replaced by the endpoint result, which may be null.
                coupons = await CallWpEndpointAsync(async () => await restServiceEndpoint.GetCoupons());
            }

            // Either branch can leave the list null or untouched, so callers always receive a
            // list, possibly empty.
            if (coupons == null)
            {
                coupons = new List<WpCoupon>();
            }

            return coupons;
        }
    }
}
