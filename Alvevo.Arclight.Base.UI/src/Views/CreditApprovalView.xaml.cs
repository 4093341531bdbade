/*
 * Runs two endless, concurrent animations on a loading view: one repeatedly swaps an icon between
 * two glyphs during a rotation sequence, the other cycles trailing dots after a status label.
 */
using System;
using System.Threading.Tasks;
using Alvevo.SharedLibrary.Helper;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreditApprovalView : ContentView
    {
        private Label RotateIcon, LoadingText;
        private ContentView This;

        public CreditApprovalView()
        {
            InitializeComponent();
            // Neither call is awaited, so both loops run side by side after construction and never
            // finish.
            RotateText();
            AnimateEllipsis();
        }

        private async void RotateText()
        {
            RotateIcon.Text = "\u274C";
            await Task.Delay(3000);
            RotateIcon.Text = "\u2705";

            while (true)
            {
                await AnimationHelper.RotateXTo(RotateIcon, 90);
                // The glyph swaps once per loop, after the step to 90 and before the steps to 180,
                // 90 and 0.
                RotateIcon.Text = RotateIcon.Text == "\u274C" ? "\u2705" : "\u274C";
                await AnimationHelper.RotateXTo(RotateIcon, 180);
                await AnimationHelper.RotateXTo(RotateIcon, 90);
                await AnimationHelper.RotateXTo(RotateIcon, 0);
            }
        }

        private async void AnimateEllipsis()
        {
            var dotCount = 0;
            while (true)
            {
                string dots = new('.', dotCount);
                LoadingText.Text = $"正在获取信审报告{dots}";
                // Modulo 4 cycles the count 0, 1, 2, 3, 0, showing zero to three dots in turn
                // every 500 ms.
                dotCount = (dotCount + 1) % 4;

                await Task.Delay(500);
            }
        }
    }
}
