/*
 * Builds the stock line for a product row: a fixed Text, a bindable TextColor, and flags for
 * stock, backorder and add-to-cart. Each public constructor takes the session and settings
 * services from its arguments or from the MvvmCross container. It then picks either a plain
 * in-stock or out-of-stock label or a quantity-based text. That text depends on the current user's
 * permissions: exact quantities, rough bands from the store's site settings, or only a label. For
 * a StockQuantityModel, the text method stores the sellable and physical quantities, and the
 * colour method then reads them, so the text method must run first.
 */
using System;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using MvvmCross.Navigation;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class StockQuantityItemViewModel : BaseItemViewModel
    {
        readonly ISessionService _session;
        readonly ISettingsService _settings;

        readonly decimal _stockQuantity;
        decimal _sellableStockQuantity;
        decimal _physicalStockQuantity;
        bool _isBackorderAllowed;
        bool _isInStock;
        Color _textColor;
        /// <summary>
        /// Read again on each access, so it follows whichever user the session holds at that
        /// moment; IsBackorderAllowedVisible depends on it.
        /// </summary>
        bool EnableReadPhysicalStocks => _session.CurrentUser.Can("read_physical_stocks");
        /// <summary>
        /// Starts true and changes only when GetRoughQuantity matches a band, which sets it to the
        /// inverse of that band's PreventAddingToCart.
        /// </summary>
        bool _canAddToCart = true;

        StockQuantityItemViewModel()
        {
        }

        public StockQuantityItemViewModel(decimal? stockQuantity, bool isBackorderAllowed, bool manageStock, bool inStock, bool backorderAllowedValueIsOverwritten = false, ISessionService sessionService = null, ISettingsService settingsService = null)
        {
            _session = sessionService ?? MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();
            _settings = settingsService ?? MvvmCross.Mvx.IoCProvider.Resolve<ISettingsService>();

            // A null quantity is stored as zero.
            _stockQuantity = stockQuantity == null ? decimal.Zero : stockQuantity.Value;
            // The lifted comparison is false for null, so a missing quantity leaves IsInStock
            // equal to the inStock flag; a positive quantity marks the item in stock even when the
            // flag is false.
            IsInStock = inStock || stockQuantity > decimal.Zero;

            // When stock is not managed and the backorder value is not overwritten, only the
            // inStock flag decides label and colour, and IsBackorderAllowed stays false.
            if (!manageStock && !backorderAllowedValueIsOverwritten)
            {
                Text = inStock ? AppResource.InStock : AppResource.OutOfStock;
                TextColor = inStock ? ColorStyle.SuccessColor : ColorStyle.DangerColor;
                return;
            }

            // Otherwise the quantity and backorder flag decide: for example, 0 with backorder
            // allowed gives the backorder message in dark orange, or the formatted zero for an
            // exact-permission user.
            Text = ToText(StockQuantity, isBackorderAllowed);
            TextColor = ToTextColor(StockQuantity, isBackorderAllowed);
            IsBackorderAllowed = isBackorderAllowed;
        }

        public StockQuantityItemViewModel(StockQuantityModel stockQuantityModel, bool isBackorderAllowed, bool manageStock, bool inStock, bool backorderAllowedValueIsOverwritten = false, ISessionService sessionService = null, ISettingsService settingsService = null)
        {
            _session = sessionService ?? MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();
            _settings = settingsService ?? MvvmCross.Mvx.IoCProvider.Resolve<ISettingsService>();

            // A null model yields a null quantity, which is stored as zero below.
            var stockQuantity = stockQuantityModel?.StockQuantity;

            _stockQuantity = stockQuantity == null ? decimal.Zero : stockQuantity.Value;
            IsInStock = inStock || stockQuantity > decimal.Zero;

            // On this branch stockQuantityModel must be non-null unless the early return is taken.
            if (EnableReadPhysicalStocks)
            {
                if (!manageStock && !backorderAllowedValueIsOverwritten)
                {
                    Text = inStock ? AppResource.InStock : AppResource.OutOfStock;
                    TextColor = inStock ? ColorStyle.SuccessColor : ColorStyle.DangerColor;
                    return;
                }

                // ToText stores the sellable and physical quantities on the properties, and
                // ToTextColor reads those properties rather than its argument, so this order is
                // required.
                Text = ToText(stockQuantityModel, isBackorderAllowed);
                TextColor = ToTextColor(stockQuantityModel, isBackorderAllowed);
                IsBackorderAllowed = isBackorderAllowed;
            }
            else
            {
                // Without the physical-stock permission, backorderAllowedValueIsOverwritten is
                // ignored and only manageStock selects the plain label; otherwise the single
                // quantity is used as in the decimal constructor.
                if (!manageStock)
                {
                    Text = inStock ? AppResource.InStock : AppResource.OutOfStock;
                    TextColor = inStock ? ColorStyle.SuccessColor : ColorStyle.DangerColor;
                    return;
                }

                Text = ToText(StockQuantity, isBackorderAllowed);
                TextColor = ToTextColor(StockQuantity, isBackorderAllowed);
                IsBackorderAllowed = isBackorderAllowed;
            }
        }

        public StockQuantityItemViewModel(StockStatus stockStatus, ISessionService sessionService = null, ISettingsService settingsService = null)
        {
            _session = sessionService ?? MvvmCross.Mvx.IoCProvider.Resolve<ISessionService>();
            _settings = settingsService ?? MvvmCross.Mvx.IoCProvider.Resolve<ISettingsService>();

            // No quantity is known here, so StockQuantity is zero and any status other than
            // InStock goes through the zero-quantity text path.
            _stockQuantity = decimal.Zero;
            IsInStock = stockStatus == StockStatus.InStock;
            IsBackorderAllowed = stockStatus == StockStatus.BackOrdersAllowed;
            // BackOrdersAllowed leads to ToText(0, true), which gives the backorder message, or
            // the formatted zero for a user with exact permission; any other non-InStock status
            // gives OutOfStock or that same formatted zero.
            Text = IsInStock ? AppResource.InStock : ToText(decimal.Zero, IsBackorderAllowed);
            // This constructor uses WarningColor for backorders, whereas ToTextColor uses
            // DarkOrange.
            TextColor = IsInStock ? ColorStyle.SuccessColor : IsBackorderAllowed ? ColorStyle.WarningColor : ColorStyle.DangerColor;
        }

        /// <summary>
        /// Set once in a constructor and raises no change notification.
        /// </summary>
        public string Text { get; }

        public Color TextColor
        {
            get => _textColor;
            set
            {
                if (_textColor == value)
                {
                    return;
                }

                _textColor = value;
                RaisePropertyChanged(() => TextColor);
            }
        }

        public decimal StockQuantity => _stockQuantity;

        public decimal SellableStockQuantity
        {
            get => _sellableStockQuantity;
            set
            {
                // decimal.Equals compares numeric value, so setting 5.00 over 5 raises nothing.
                if (_sellableStockQuantity.Equals(value))
                {
                    return;
                }

                _sellableStockQuantity = value;
                RaisePropertyChanged(() => SellableStockQuantity);
            }
        }

        public decimal PhysicalStockQuantity
        {
            get => _physicalStockQuantity;
            set
            {
                if (_physicalStockQuantity.Equals(value))
                {
                    return;
                }

                _physicalStockQuantity = value;
                RaisePropertyChanged(() => PhysicalStockQuantity);
            }
        }

        public bool CanAddToCart
        {
            get => _canAddToCart;
            set
            {
                if (_canAddToCart == value)
                {
                    return;
                }

                _canAddToCart = value;
                RaisePropertyChanged(() => CanAddToCart);
            }
        }

        public bool IsBackorderAllowed
        {
            get => _isBackorderAllowed;
            set
            {
                if (_isBackorderAllowed == value)
                {
                    return;
                }

                _isBackorderAllowed = value;
                // The visibility flag is derived from this one, so its change is raised as well.
                RaisePropertyChanged(() => IsBackorderAllowedVisible);
                RaisePropertyChanged(() => IsBackorderAllowed);
            }
        }

        /// <summary>
        /// True only when backorders are allowed and the current user may read physical stocks.
        /// </summary>
        public bool IsBackorderAllowedVisible => IsBackorderAllowed && EnableReadPhysicalStocks;

        public bool IsInStock
        {
            get => _isInStock;
            set
            {
                if (_isInStock == value)
                {
                    return;
                }

                _isInStock = value;
                RaisePropertyChanged(() => IsInStock);
            }
        }

        /// <summary>
        /// Exact permission shows the number; rough permission shows a configured band and falls
        /// back to the number when no band matches; otherwise only "in stock". Without a signed-in
        /// user a positive quantity shows only "in stock".
        /// </summary>
        string ToText(decimal stockQuantity, bool isBackorderAllowed)
        {
            // CurrentUser may be null; every permission check in this method guards against that.
            var user = _session.CurrentUser;

            var exactStockQuantities = user != null && user.Can("read_exact_stock_quantities");

            if (stockQuantity > decimal.Zero)
            {
                if (exactStockQuantities)
                {
                    return GetInStockText(stockQuantity);
                }

                if (user != null && user.Can("read_rough_stock_quantities"))
                {
                    var roughQuantity = GetRoughQuantity(stockQuantity);

                    return string.IsNullOrEmpty(roughQuantity) ? string.Format(AppResource.StockQuantityInStock, ToTwoDecimalString(stockQuantity)) : roughQuantity;
                }

                return AppResource.InStock;
            }

            // Exact-permission users see zero or negative quantities as numbers too; for example,
            // -2 is shown through the StockQuantityInStock format as "-2".
            if (stockQuantity <= decimal.Zero && exactStockQuantities)
            {
                return string.Format(AppResource.StockQuantityInStock, ToTwoDecimalString(stockQuantity));
            }

            // Other users get the configured backorder message, with AvailableOnBackorder passed
            // to DefaultIfEmpty as the fallback, or OutOfStock when backorders are not allowed.
            if (isBackorderAllowed)
            {
                return _settings.CloudSettings.SettingsCatalog.BackorderAvailableMessage.DefaultIfEmpty(AppResource.AvailableOnBackorder);
            }

            return AppResource.OutOfStock;
        }

        /// <summary>
        /// Internal, so other types in the assembly can produce the same exact-quantity text,
        /// formatted with ToTwoDecimalString.
        /// </summary>
        internal static string GetInStockText(decimal stockQuantity)
        {
            return string.Format(AppResource.StockQuantityInStock, ToTwoDecimalString(stockQuantity));
        }

        string ToText(StockQuantityModel stockQuantityModel, bool isBackorderAllowed)
        {
            var user = _session.CurrentUser;
            var exactStockQuantities = user != null && user.Can("read_exact_stock_quantities");

            // These assignments raise change notifications, and ToTextColor(StockQuantityModel)
            // reads these values afterwards.
            SellableStockQuantity = stockQuantityModel.SellableStockQuantity;
            PhysicalStockQuantity = stockQuantityModel.PhysicalStockQuantity;

            // Either quantity being positive counts as in stock; for example, sellable 0 and
            // physical 4 shows both numbers to an exact-permission user.
            if (SellableStockQuantity > decimal.Zero || PhysicalStockQuantity > decimal.Zero)
            {
                if (exactStockQuantities)
                {
                    return string.Format(AppResource.MultipleStockQuantityTypeInStock, ToTwoDecimalString(SellableStockQuantity), ToTwoDecimalString(PhysicalStockQuantity));
                }

                if (user.Can("read_rough_stock_quantities"))
                {
                    // Each quantity is matched on its own, and CanAddToCart keeps the value from
                    // the last band that matched, so the physical band decides when both match.
                    // Rough text is used only when both match; otherwise both numbers are shown.
                    var sellableRoughQuantity = GetRoughQuantity(SellableStockQuantity);
                    var physicalRoughQuantity = GetRoughQuantity(PhysicalStockQuantity);

                    return !string.IsNullOrEmpty(sellableRoughQuantity) && !string.IsNullOrEmpty(physicalRoughQuantity)
                               ? string.Format(AppResource.MultipleStockQuantityTypeInStock, sellableRoughQuantity, physicalRoughQuantity)
                               : string.Format(AppResource.MultipleStockQuantityTypeInStock, ToTwoDecimalString(SellableStockQuantity), ToTwoDecimalString(PhysicalStockQuantity));
                }

                return AppResource.InStock;
            }

            // Reached only when both quantities are zero or below, so this shows the numbers
            // exactly when the user has exact permission.
            if ((SellableStockQuantity <= decimal.Zero || PhysicalStockQuantity <= decimal.Zero) && exactStockQuantities)
            {
                return string.Format(AppResource.MultipleStockQuantityTypeInStock, ToTwoDecimalString(SellableStockQuantity), ToTwoDecimalString(PhysicalStockQuantity));
            }

            return AppResource.OutOfStock;
        }

        /// <summary>
        /// The "0.##" format keeps at most two decimals, drops trailing zeros and uses the current
        /// culture's separator: 3.456 gives "3.46", 2.50 gives "2.5" and 5 gives "5".
        /// </summary>
        internal static string ToTwoDecimalString(decimal value)
        {
            return value.ToString("0.##");
        }

        /// <summary>
        /// A positive quantity gets the success colour; zero or below gets dark orange when
        /// backorders are allowed, otherwise the danger colour.
        /// </summary>
        Color ToTextColor(decimal stockQuantity, bool isBackorderAllowed)
        {
            if (stockQuantity > decimal.Zero)
            {
                return ColorStyle.SuccessColor;
            }

            return isBackorderAllowed ? Color.DarkOrange : ColorStyle.DangerColor;
        }

        Color ToTextColor(StockQuantityModel stockQuantityModel, bool isBackorderAllowed)
        {
            // Uses the properties filled by ToText. Both positive gives success; exactly one
            // positive (for example, sellable 3 and physical 0) gives dark orange; both zero or
            // below gives danger.
            if (SellableStockQuantity > decimal.Zero && PhysicalStockQuantity > decimal.Zero)
            {
                return ColorStyle.SuccessColor;
            }

            if ((SellableStockQuantity <= decimal.Zero && PhysicalStockQuantity > decimal.Zero) || (PhysicalStockQuantity <= decimal.Zero && SellableStockQuantity > decimal.Zero))
            {
                return Color.DarkOrange;
            }

            if (SellableStockQuantity <= decimal.Zero || PhysicalStockQuantity <= decimal.Zero)
            {
                return ColorStyle.DangerColor;
            }

            return ColorStyle.DangerColor;
        }

        /// <summary>
        /// Bands come from the store's site meta and are tried in list order, and the first match
        /// wins. "&gt;" and "&lt;" compare strictly, and any other operator never matches. With
        /// bands "&gt;" 10 and "&lt;" 5, quantities 12 and 3 match, while 7, 10 and 5 match nothing
        /// and return empty, which makes callers fall back to the number.
        /// </summary>
        string GetRoughQuantity(decimal stockQuantity)
        {
            var roughStockQuantities = _settings.SiteMeta.Store.Meta.RoughStockQuantities;
            var stringEmpty = string.Empty;

            if (!roughStockQuantities.IsNullOrEmpty())
            {
                foreach (var roughStockQuantity in roughStockQuantities)
                {
                    if (roughStockQuantity.ComparisonOperator.Equals(">"))
                    {
                        if (!(stockQuantity > roughStockQuantity.Quantity))
                        {
                            continue;
                        }
                        // A match also sets whether the item may be added to the cart.
                        CanAddToCart = !roughStockQuantity.PreventAddingToCart;
                        return roughStockQuantity.DisplayAs;
                    }

                    if (!roughStockQuantity.ComparisonOperator.Equals("<") || !(stockQuantity < roughStockQuantity.Quantity))
                    {
                        continue;
                    }

                    CanAddToCart = !roughStockQuantity.PreventAddingToCart;
                    return roughStockQuantity.DisplayAs;
                }
            }

            return stringEmpty;
        }
    }
}
