/*
 * Returns the first candidate printer whose permissions are granted and which connects, or null
 * when none does.
 */
using MvvmCross;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Hardware
{
    public class PrinterFactory : IPrinterFactory
    {

        /// <summary>
        /// Every read builds a new list and constructs a fresh BleThermalPrinter through the IoC
        /// container, so each GetPrinterAsync call works with new instances.
        /// </summary>
        private IList<IPrinter> PossiblePrinters => new List<IPrinter>
        {
            Mvx.IoCProvider.IoCConstruct<BleThermalPrinter>()
        };

        public async Task<IPrinter> GetPrinterAsync()
        {
            foreach(var printer in PossiblePrinters)
            {
                var permitted = await printer.EnsurePermissionsAsync();
                if (permitted)
                {
                    var connected = await printer.TryConnectAsync();
                    if (connected)
                    {
                        return printer;
                    }
                }
            }

            return null;
        }
    }
}
