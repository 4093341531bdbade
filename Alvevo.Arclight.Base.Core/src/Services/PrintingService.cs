/*
 * Sends raw bytes to a printer from the injected factory, choosing between two connection routines
 * and reporting each step to the analytics service. PrintAsync runs the Android 12-and-above
 * routine first when the platform check is true, and falls back to the iOS and Android
 * 11-and-below routine on any false result from it. Both routines share the ConnectedPrinter
 * property through EnsureConnectedAsync, so one printer is reused across calls until it reports
 * disconnected. Exceptions raised inside either routine are caught, tracked and turned into false.
 * Of the static PrintDebugInfo overloads, the string and exception ones forward to DebugUtils.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using Alvevo.Arclight.Base.Core.Hardware;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.StockCount;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.SharedLibrary.Utils;
using Alvevo.SharedLibrary.Services;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class PrintingService : IPrintingService
    {
        private readonly IPrinterFactory _printerFactory;
        private readonly IUserDialogs _dialogs;

        public PrintingService(IPrinterFactory printerFactory)
        {
            _printerFactory = printerFactory;
            // Both dependencies come from the MvvmCross IoC container at construction, so
            // IUserDialogs and IAnalyticsService must already be registered when this service is
            // created.
            _dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();

            Analytics = Mvx.IoCProvider.Resolve<IAnalyticsService>();
        }
        
        /// <summary>
        /// Holds the printer between calls, and only EnsureConnectedAsync replaces it.
        /// </summary>
        private IPrinter ConnectedPrinter { get; set; }

        public async Task<bool> PrintAsync(byte[] bytes)
        {
            var result = false;
            
            // A false result from the newer routine falls through to the older one, whatever
            // caused it: the flag forcing older Bluetooth checks, a refused permission, a failed
            // print or a caught exception.
            if (AnalyticsServiceUtil.IsAndroidVersionTwelveAndAbove)
            {
                result = await PrintForAndroidTwelveAndAboveAsync(bytes);
                
                if (result)
                {
                    return result;
                }
            }

            result = await PrintForIosAndAndroidElevenAndBelowAsync(bytes);

            return result;
        }
        
        /// <summary>
        /// True only when a printer has been obtained and that printer reports a live connection.
        /// </summary>
        private bool IsConnected
        {
            get { return ConnectedPrinter != null && ConnectedPrinter.IsConnected; }
        }

        /// <summary>
        /// Asks the factory for a printer only when none is held or the held one reports
        /// disconnected, so a live connection is reused. Whatever the factory returns, even null,
        /// replaces the held printer.
        /// </summary>
        private async Task EnsureConnectedAsync()
        {
                if (ConnectedPrinter == null || !ConnectedPrinter.IsConnected)
                {
                    ConnectedPrinter = await _printerFactory.GetPrinterAsync();
                }
        }
        
        public static async void PrintDebugInfo(WpUser user)
        {
        }

        public static async void PrintDebugInfo(IList<WpStockCountEvent> list)
        {
        }

        public static void PrintDebugInfo(ObservableCollection<SupplierCustomer> supplierList)
        {
        }

        public static void PrintDebugInfo(WpProduct product)
        {
        }

        public static void PrintDebugInfo(string text)
        {
            DebugUtils.PrintDebugInfo(text);
        }

        public static void PrintDebugInfo(System.Reflection.MethodBase methodBase)
        {
        }

        public static void PrintDebugInfo(System.Exception x)
        {
            DebugUtils.PrintDebugInfo(x);
        }

        internal static void PrintDebugInfo(IEnumerable<ShortcutItemViewModel> items)
        {
        }

        public static void PrintDebugInfo(System.Collections.Generic.IList<WpPriceHistoryItem> list)
        {
        }

        public static void PrintDebugInfo(System.Collections.Generic.IList<PriceItemViewModel> list)
        {
        }
        
        protected IAnalyticsService Analytics { get; }

        private async Task<bool> PrintForIosAndAndroidElevenAndBelowAsync(byte[] bytes)
        {
            var data = new Dictionary<string, object>();
            var methodName = "PrintForIosAndAndroidElevenAndBelowAsync";

            try
            {
                // Writes the bytes to the console, decoded as text with Encoding.Default.
                Console.WriteLine(System.Text.Encoding.Default.GetString(bytes));

                await Analytics.Identify();

                var eventName = methodName + "EnsureConnectedAsync";
                
                data.Clear();
                // Every event sends a one-entry dictionary keyed by the event name, and the same
                // dictionary is cleared and reused for each event.
                data[eventName] = eventName;
                
                Analytics.TrackEvent(eventName, data);

                await EnsureConnectedAsync();

                eventName = methodName + "PRINT_IN_DROID_11_IOS";
                       
                data.Clear();
                data[eventName] = eventName;
                
                Analytics.TrackEvent(eventName, data);

                // The connection state is captured before printing, so the result needs both that
                // state and the printer's own success. If the factory yielded null, the PrintAsync
                // call below throws and the catch returns false.
                var isConnected = IsConnected;
                var isPrinted = await ConnectedPrinter.PrintAsync(bytes);

                var result = isConnected && isPrinted;
                
                // This is the same event name as the earlier step, so the two events differ only
                // in their data value, for example
                // "PRINT_IN_DROID_11_IOS[False]isConnected[False]isPrinted[True]".
                eventName = methodName + "PRINT_IN_DROID_11_IOS";
                       
                data.Clear();
                data[eventName] = $"PRINT_IN_DROID_11_IOS[{result}]" +
                                  $"isConnected[{isConnected}]" +
                                  $"isPrinted[{isPrinted}]";

                Analytics.TrackEvent(eventName, data);
                
                return result;
            }
            catch (Exception x)
            {
                // Exception events carry the type and message from GetErrorMessage, and the
                // exception is also echoed through PrintDebugInfo.
                var eventName = methodName + "Exception";
                
                data.Clear();
                data[eventName] = GetErrorMessage(x);

                Analytics.TrackEvent(eventName, data);
                
                PrintDebugInfo(x);

                return false;
            }
        }

        private async Task<bool> PrintForAndroidTwelveAndAboveAsync(byte[] bytes)
        {
            var data = new Dictionary<string, object>();
            var methodName = "PrintForAndroidTwelveAndAboveAsync";

            try
            {
                // The Bluetooth requestor is read from a static on BaseViewModel, so it must be
                // set before printing.
                var bluetoothRequestor = BaseViewModel.BluetoothRequestor;

                // When the requestor demands the older Bluetooth checks, this routine declines
                // before tracking anything, and PrintAsync then uses the older routine.
                if (bluetoothRequestor.EnforceAndroidElevenAndBelowBluetoothChecking)
                {
                    return false;
                }
                
                Console.WriteLine(System.Text.Encoding.Default.GetString(bytes));

                await Analytics.Identify();

                var eventName = methodName + "RequestBluetoothPermission";
                
                data.Clear();
                data[eventName] = eventName;
                
                Analytics.TrackEvent(eventName, data);

                // A refused permission returns false before any connection attempt, which also
                // sends PrintAsync to the older routine.
                if (!bluetoothRequestor.RequestBluetoothPermission())
                {
                    return false;
                }
                
                eventName = methodName + "EnsureConnectedAsync";
                
                data.Clear();
                data[eventName] = eventName;
                
                Analytics.TrackEvent(eventName, data);
                
                await EnsureConnectedAsync();

                // As in the older routine, both the connection state before printing and the
                // printer's reported success must be true.
                var isConnected = IsConnected;
                var isPrinted = await ConnectedPrinter.PrintAsync(bytes);

                var result = isConnected && isPrinted;
                
                eventName = methodName + "PRINT_DROID_12";
                       
                data.Clear();
                data[eventName] = $"PRINT_DROID_12[{result}]" +
                                  $"isConnected[{isConnected}]" +
                                  $"isPrinted[{isPrinted}]";

                Analytics.TrackEvent(eventName, data);

                return result;
            }
            catch (Exception x)
            {
                var eventName = methodName + "Exception";
                
                data.Clear();
                data[eventName] = GetErrorMessage(x);

                Analytics.TrackEvent(eventName, data);

                PrintDebugInfo(x);

                return false;
            }
        }
        
        /// <summary>
        /// Formats an exception for analytics. For example, an InvalidOperationException with
        /// message "busy" becomes "x.GetType()[System.InvalidOperationException] x.Message[busy]".
        /// </summary>
        private static string GetErrorMessage(Exception x)
        {
            return $"x.GetType()[{x.GetType()}] x.Message[{x.Message}]";
        }

        private IPrinter _connectedPrinter;
    }
}
