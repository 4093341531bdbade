/*
 * Builds a stock label from three bound values read by position: an EAN-exists flag, an
 * RFID-exists flag and an EAN stock quantity.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.UI.Converters
{
    public class BatchInventoryStockLabelConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool eanExist = false;
            bool rfidExist = false;
            decimal eanStock = 0m;

            // A null slot keeps its default of false or 0, while a non-null slot of another type
            // makes the unboxing cast throw.
            if (values[0] != null)
            {
                eanExist = (bool) values[0];
            }

            if (values[1] != null)
            {
                rfidExist = (bool) values[1];
            }

            if (values[2] != null)
            {
                eanStock = (decimal)values[2];
            }

            if (eanExist && !rfidExist)
            {
                return AppResource.InStock;
            }

            if (!eanExist && !rfidExist)
            {
                return AppResource.OutOfStock;
            }

            // Whenever the RFID flag is set, the label carries the quantity: 12 gives "12", a
            // space, then the lower-case in-stock text. Without that flag, only the flag-based
            // resource text is shown.
            if (eanExist && rfidExist)
            {
                return string.Format("{0} {1}", eanStock, AppResource.InStockLowerCaseStart);
            }

            if (!eanExist && rfidExist)
            {
                return string.Format("{0} {1}", eanStock, AppResource.InStockLowerCaseStart);
            }

            return AppResource.Error;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Going back to what you had isn't supported.");
        }
    }
}
