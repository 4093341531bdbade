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
            CustomerCreditStatus status = value;
            if (status.ToBlock)
            {
                return AppResource.Blocked;
            }
            else if (status.CreditWarning)
            {
                return AppResource.Warning;
            }

            return null;
        }
    }
}
