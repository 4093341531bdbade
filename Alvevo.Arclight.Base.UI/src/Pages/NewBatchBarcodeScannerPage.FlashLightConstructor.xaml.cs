/*
 * Builds the batch barcode scanner page, which is presented wrapped in a navigation page, and
 * gives its flashlight control a starting image.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Essentials;
using Alvevo.Arclight.Base.UI.Services;
using Alvevo.SharedLibrary.Exceptions;
using System.Reactive.Subjects;
using Alvevo.Arclight.Base.Core.Models;
using Xamarin.Forms;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Extensions;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class NewBatchBarcodeScannerPage : BaseContentPage<NewBatchBarcodeScannerViewModel>
    {
        public NewBatchBarcodeScannerPage()
        {
            InitializeComponent();
            // InitializeComponent creates the XAML-named flashLight field, so this assignment must
            // follow it; before that call the field is still null.
            flashLight.Source = "on.svg";
        }
    }
}
