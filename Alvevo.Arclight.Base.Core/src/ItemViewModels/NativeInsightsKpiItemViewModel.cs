/*
 * Turns a nullable target and actual amount into display values for a KPI item: the actual as a
 * percentage of the target, rounded to two places, currency texts, and a flag for falling short.
 */
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.Utils;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class NativeInsightsKpiItemViewModel
    {
        public NativeInsightsKpiItemViewModel(string currencySymbol, decimal? targetValue, decimal? actualValue)
        {
            CurrencySymbol = currencySymbol;
            TargetValue = targetValue ?? 0;
            ActualValue = actualValue ?? 0;

            var comparedValue = targetValue ?? 0; // when backend not efficient, its possible to have target 0.
            // A zero target becomes 1 to avoid dividing by zero, so target 0 and actual 50 gives
            // 5000%.
            comparedValue = comparedValue == 0 ? 1 : comparedValue;

            var percentage = (ActualValue / comparedValue) * 100;
            Percentage = MathUtil.Round(percentage, 2);

            // Nulls count as 0, and equal values are not negative.
            IsNegativeValue = ActualValue < TargetValue;
        }

        public string CurrencySymbol { get; set; }
        public decimal TargetValue { get; set; }
        public decimal ActualValue { get; set; }

        private decimal Percentage { get; set; }
        public string PercentageText => $"{Percentage}%";

        public bool IsNegativeValue { get; set; }

        public string TargetText => $"{AppResource.Target} {CurrencySymbol}{TargetValue:N2}";
        public string ActualText => $"{CurrencySymbol}{ActualValue:N2}";
    }
}
