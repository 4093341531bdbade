/*
 * Labels a payment row: new payments show their method name, and every other row shows the
 * credit-note text.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Resources;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class MultiPaymentMethodNameConverter : BaseValueConverter<DocumentItemViewModel, string>
    {
        protected override string Convert(DocumentItemViewModel value, Type targetType, object parameter, CultureInfo culture)
        {
            
                // value is not null here, because the base class returns null for a null source
                // before calling this override.
                if (value.IsNewPayment)
                {
                    return value.PaymentMethodName;
                }
                else
                {
                    return AppResource.CreditNote;
                }
            
        }
    }
}
