/*
 * Drives the loading state with two endless async loops: one spins an icon, the other cycles
 * trailing dots on a label every half second.
 */
using System;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class CreditApprovalView : ContentView
    {
        private async void rotating()
        {
            while (true)
            {
                await RotateIcon.ScaleXTo(-1, 250);
                await RotateIcon.RotateTo(360, 2000);
                // Resetting to 0 lets the next RotateTo(360) animate a full turn again, since it
                // already ends at 360.
                RotateIcon.Rotation = 0;
            }
        }

        private async void loadingTextAsync()
        {
            var loadingText = "Loading";
            var workingOnIt = "Loading";
            while (true)
            {
                workingOnIt += ".";
                LoadingText.Text = workingOnIt;
                await Task.Delay(500);
                // Dots are appended before this check, so the label shows one to four dots; at
                // "Loading...." the length is 11, which exceeds 10, so it resets.
                if (workingOnIt.Length > loadingText.Length + 3)
                {
                    // reset
                    workingOnIt = loadingText;
                    LoadingText.Text = workingOnIt;
                }
            }
        }
    }
}
