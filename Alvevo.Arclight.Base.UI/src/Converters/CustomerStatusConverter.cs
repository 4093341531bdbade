/*
 * Maps a customer's credit status onto a resource text for display by checking its two flags in
 * turn inside the typed Convert override.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

using static Alvevo.Arclight.Base.Core.ItemViewModels.UserItemViewModel;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class CustomerStatusConverter : BaseValueConverter<CustomerCreditStatus, string>
    {
        /// <summary>
        /// Blocked wins over a credit warning. With neither flag set, null is returned.
        /// </summary>
        protected override string Convert(CustomerCreditStatus value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, ToBlock true with CreditWarning also true returns AppResource.Blocked,
            // and CreditWarning is never read.
            if (value.ToBlock)
            {
                return AppResource.Blocked;
            }
            else if (value.CreditWarning)
            {
                return AppResource.Warning;
            }

            return null;
        }
    }
}
