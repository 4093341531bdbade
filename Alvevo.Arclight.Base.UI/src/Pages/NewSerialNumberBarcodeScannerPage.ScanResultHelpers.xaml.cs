/*
 * Pairs a string with a fixed true flag in a value tuple, through a private nested helper of the
 * page class.
 */
using MvvmCross.Forms.Presenters.Attributes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{

    public partial class NewSerialNumberBarcodeScannerPage : BaseContentPage<Arclight.Base.Core.ViewModels.NewSerialNumberBarcodeScannerViewModel>
    {
        private sealed partial class ScanResultHelpers
        {
            /// <summary>
            /// The string passes through unchanged, null included; only the second item is fixed at
            /// true.
            /// </summary>
            private static System.ValueTuple<string, bool> ToAcceptedResult(string value)
            {
                return new System.ValueTuple<string, bool>(value, true);
            }
        }
    }
}
