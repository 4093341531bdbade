/*
 * Credit provider whose charge rate, due day and description come from the user through
 * InitializeParameters. The factory calls that method before handing the provider out. Payment
 * opens the UOB payment screen with the order and the rounded amount, then turns the screen's
 * boolean result into a transaction result.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.MangoCredit
{
    public class UobPaymentMethod : BaseMangoCreditProvider
    {
        /// <summary>
        /// Fixed label shown until InitializeParameters replaces it with the available-limit text.
        /// </summary>
        private string _description = "UOB Bank";
        
        public UobPaymentMethod(ISettingsService settings, IAppConfigurationService appConfiguration, IMvxNavigationService navigation) : base(appConfiguration)
        {
            Settings = settings;
            Navigation = navigation;
        }

        public override string Name => "UOB";

        public override string Description => _description;

        public override string SvgIconPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.MangoCredit.Uob.svg";

        public override string Slug => "uob";

        public override string MangoCreditProviderLogoPath => "resource://Alvevo.Arclight.Base.UI.Resources.Images.MangoCredit.Uob.svg";

        private IMvxNavigationService Navigation { get; }
        
        private ISettingsService Settings { get; }

        /// <summary>
        /// Stays 0 until InitializeParameters sets it. GetNextPaymentDate can only build a date
        /// when this is at least 1.
        /// </summary>
        public int DueDayInNextMonth { get; private set; }
        
        public override DateTime GetNextPaymentDate(DateTime invoiceDate)
        {
            // Only the year and month of the shifted date are used. The day is capped at that
            // month's length: due day 31 in a 30-day month gives day 30, and due day 15 gives day
            // 15.
            var d = invoiceDate.AddMonths(1);
            return new DateTime(d.Year, d.Month, Math.Min(DueDayInNextMonth, DateTime.DaysInMonth(d.Year, d.Month)));
        }

        public override void InitializeParameters(WpUser user)
        {
            MerchantChargeRatePercent = user.MangoCreditRate;
            DueDayInNextMonth = user.MangoCreditDueDay;
            // N2 formats the limit with two decimals and culture-based grouping, so 1234.5 shows
            // as 1,234.50 under a comma-grouping culture.
            _description = $"{AppResource.AvailableLimit} | {Settings.CurrencySymbol}{user.MangoCreditAvailableLimit:N2}";
        }

        protected override async Task<TransactionResult<WpOrder>> ExecuteMangoCreditFlowAsync(WpOrder order)
        {
            var total = order.GetTotal();
            var param = new UobPaymentParameter
            {
                Order = order,
                Amount = Math.Round(GetOutstandingTotalIncludingCharges(total), 2)
            };
            // Waits until the screen closes with a bool. False gives a failed result that carries
            // no order.
            var isSuccessful = await Navigation.Navigate<UobPaymentViewModel,UobPaymentParameter,bool>(param);
            return isSuccessful
                ? TransactionResult<WpOrder>.GetSuccessfulTransactionResult(order)
                : TransactionResult<WpOrder>.GetFailedTransactionResult();
        }
    }
}
