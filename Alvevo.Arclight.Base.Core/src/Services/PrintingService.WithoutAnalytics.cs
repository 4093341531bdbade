/*
 * Sends raw bytes to a printer, getting a new printer from the factory when there is none or the
 * current one has lost its connection.
 */
using Alvevo.Arclight.Base.Core.Hardware;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.SharedLibrary.Services;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class PrintingService : IPrintingService
    {
        public async Task<bool> PrintAsync(byte[] bytes)
        {
            System.Console.WriteLine(System.Text.Encoding.Default.GetString(bytes));
            await EnsureConnectedAsync();
            // The && short-circuits, so the method returns false without printing when the factory
            // yields no printer or a printer that is not connected.
            return IsConnected && await _connectedPrinter.PrintAsync(bytes);
        }

        private bool IsConnected => _connectedPrinter != null && _connectedPrinter.IsConnected;

        private async Task EnsureConnectedAsync()
        {
            if (_connectedPrinter == null || !_connectedPrinter.IsConnected)
            {
                _connectedPrinter = await _printerFactory.GetPrinterAsync();
            }
        }
    }
}
