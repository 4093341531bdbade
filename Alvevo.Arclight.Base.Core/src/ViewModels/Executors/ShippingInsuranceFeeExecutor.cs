/*
 * Lets a user overwrite or reset the shipping or insurance fee of a named cart. The entry point
 * checks whether that kind of fee is already overwritten. If it is, an action sheet offers edit or
 * reset; if not, the user goes straight to a fee prompt. A valid entry is written into the first
 * fee line, and the cart service records an overwritten flag together with a fee to restore later.
 * Reset reads that stored fee back, clears the flag and writes the fee into the first line. For
 * shipping, the stored fee is recalculated through the fee service, depending on the line's method
 * id and a cloud setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Models.WordPress;


namespace Alvevo.Arclight.Base.Core.ViewModels.Executors {
    public class ShippingInsuranceFeeExecutor : IShippingInsuranceFeeExecutor {
        private readonly IUserDialogs _dialogs;
        private readonly ICartService _cart;
        private readonly ISettingsService _settings;
        private readonly IFeeService _feeService;
        public ShippingInsuranceFeeExecutor (
            IUserDialogs dialogs,
            ICartService cart,
            ISettingsService settings,
            IFeeService feeService) {
            _dialogs = dialogs;
            _cart = cart;
            _settings = settings;
            _feeService = feeService;
        }

        /// <summary>
        /// The fee kind decides which overwritten flag is read, so shipping and insurance are
        /// tracked independently per cart name.
        /// </summary>
        public async Task EditFeeRequestAsync(WpOrder order, IList<WpSmFeeMethod> feeLines, string cartName, FeeLinesType feeLinesType) {
            if (feeLinesType == FeeLinesType.Shipping
                    ? _cart.GetIsShippingFeeOverwritten(cartName)
                    : _cart.GetIsInsuranceFeeOverwritten(cartName)) {
                await EditOrResetFeeAsync(order,  feeLines, cartName, feeLinesType);
            } else {
                await EditFeeAsync(order,  feeLines, cartName, feeLinesType);
            }
        }

        private async Task EditOrResetFeeAsync(WpOrder order, IList<WpSmFeeMethod> feeLines, string cartName,
            FeeLinesType feeLinesType) {
            // The action sheet returns the chosen button's text, so it is compared against
            // resource strings. Any result other than Cancel or EditFee is handled as a reset.
            var result = await _dialogs.ActionSheetAsync(AppResource.EditFeeRequest,
                AppResource.Cancel, null, null,
                AppResource.EditFee, AppResource.ResetFee);
            if (result == AppResource.Cancel) {
                return;
            }

            if (result == AppResource.EditFee) {
                await EditFeeAsync(order, feeLines, cartName, feeLinesType);
            } else if (feeLinesType == FeeLinesType.Shipping) {
                await ResetShippingFeeAsync(order, feeLines, cartName);
            } else {
                ResetInsuranceFee(feeLines, cartName);
            }
        }

        private async Task EditFeeAsync(WpOrder order, IList<WpSmFeeMethod> feeLines, string cartName,
            FeeLinesType feeLinesType) {
            await PromptForFeeAsync(order, feeLines, cartName, feeLinesType);
        }

        private async Task ResetShippingFeeAsync(WpOrder order, IList<WpSmFeeMethod> shippingLines, string cartName) {
            
            // The stored fee goes back into the first shipping line, and passing false clears the
            // overwrite state.
            var originalShippingFee = _cart.GetOverwrittenShippingFee(cartName);
            await UpdateShippingLinesAsync(order, cartName, shippingLines, originalShippingFee, false);
        }

        private void ResetInsuranceFee(IList<WpSmFeeMethod> insuranceLines, string cartName) {
            // The stored fee is read before the flag is cleared, then written into the first
            // insurance line.
            var originalInsuranceFee = _cart.GetOverwrittenInsuranceFee(cartName);
            _cart.UpdateOverwrittenInsuranceFee(cartName, false, originalInsuranceFee);
            UpdateInsuranceLines(insuranceLines, originalInsuranceFee);
        }

        private async Task PromptForFeeAsync(WpOrder order, IList<WpSmFeeMethod> feeLines, string cartName, FeeLinesType feeLinesType) {
            // The prompt is seeded with the total of the cart's current line costs for this fee
            // kind. With "N" formatting, 1234.5 shows as 1,234.50 under an en-US culture.
            var fieldSeedValue = feeLinesType == FeeLinesType.Shipping
                ? _cart.GetCartShippingLines(cartName).Sum(m => m.Cost)
                : _cart.GetInsuranceLines(cartName).Sum(m => m.Cost);
            var result = await _dialogs.PromptAsync(AppResource.EnterFeePrompt, null, null, null, (fieldSeedValue ?? 0m).ToString("N"), InputType.DecimalNumber);
            // Cancelling leaves the lines and the cart state untouched.
            if (!result.Ok) {
                return;
            }

            var providedValueIsValid = false;
            // Parsing follows the current culture and accepts thousands separators, so the seeded
            // "1,234.50" parses back to 1234.50. "0" is accepted, while "-1" or "abc" leads to the
            // invalid-fee alert.
            if (decimal.TryParse(result.Value, out var num)) {
                providedValueIsValid = num >= 0.0M;
            }

            if (providedValueIsValid) {
                if (feeLinesType == FeeLinesType.Shipping) {
                    await UpdateShippingLinesAsync(order, cartName, feeLines, num, true);
                } else {
                    // The stored original insurance fee is the fee before the first overwrite, so a
                    // later reset restores it.
                    _cart.UpdateOverwrittenInsuranceFee(cartName, true,
                        _cart.GetIsInsuranceFeeOverwritten(cartName)
                            ? _cart.GetOverwrittenInsuranceFee(cartName)
                            : (fieldSeedValue ?? 0m));
                    UpdateInsuranceLines(feeLines, num);
                }
            } else {
                await _dialogs.AlertAsync(AppResource.InvalidFeeAlert);
            }
        }

        private async Task UpdateShippingLinesAsync(WpOrder order, string cartName, IList<WpSmFeeMethod> shippingLines, decimal shippingFee, bool isBeingOverwritten) {
            // Only the first shipping line is changed. A null or empty list returns before the
            // cart is read.
            if (shippingLines.IsNullOrEmpty()) {
                return;
            }
            var cartItems = _cart.GetCartItems(cartName);
            var shippingLine = shippingLines.First();
            shippingLine.Cost = shippingFee;
            // When overwriting, the stored fee is a recalculated one rather than the entered
            // value. flat_rate lines are calculated locally over the cart items, and table_rate
            // lines use the cloud only when the setting is on. Any other method id, or a null
            // calculation result, stores zero; a "free_shipping" line, for example, stores 0.
            if (isBeingOverwritten) {
                WpSmFeeMethod calculatedShippingLine  = null;
                // Set our original fee prior to changing the overwritten fee, so we can revert the fee to this value later if need be
                var shippingMethodIsFlatRateDefault = shippingLine.MethodId == "flat_rate";
                var shippingMethodIsTableRate = shippingLine.MethodId == "table_rate";
                var enableShippingTableRatesFeeCalculation =
                    _settings.CloudSettings.SettingsShipping.EnableShippingTableRatesFeeCalculation;
                if (shippingMethodIsFlatRateDefault) {
                    calculatedShippingLine = _feeService.CalculateCostFeeAndGetUpdatedFeeMethod(shippingLine,
                        cartItems.ToList(), FeeLinesType.Shipping);
                } else if (shippingMethodIsTableRate && enableShippingTableRatesFeeCalculation) {
                    calculatedShippingLine =
                        await _feeService.CalculateShippingFeeFromCloudAsync(order, shippingLine);
                }

                var originalFee = calculatedShippingLine?.Cost ?? decimal.Zero;
                _cart.UpdateOriginalShippingFee(cartName, isBeingOverwritten, originalFee);
                shippingLine.Cost = shippingFee;
            } else {
                // On reset, the given fee is stored unchanged with the flag false.
                _cart.UpdateOriginalShippingFee(cartName, isBeingOverwritten, shippingFee);
            }
        }

        private void UpdateInsuranceLines(IList<WpSmFeeMethod> insuranceLines, decimal insuranceFee) {
            // A null list, an empty list or a null first element leaves everything unchanged;
            // otherwise only the first line's cost is set.
            if (insuranceLines != null && insuranceLines.Any() && insuranceLines.FirstOrDefault() != null) {
                insuranceLines.FirstOrDefault().Cost = insuranceFee;
            }
        }
    }
}
