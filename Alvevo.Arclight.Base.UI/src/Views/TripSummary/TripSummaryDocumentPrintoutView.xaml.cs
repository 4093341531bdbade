/*
 * A Xamarin.Forms view built from compiled XAML that exposes two command properties, one for PDF
 * printout and one for receipt printout, so a page or view model can supply them through data
 * binding.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.TripSummary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSummaryDocumentPrintoutView : ContentView
    {
        public TripSummaryDocumentPrintoutView()
        {
            // Builds the XAML-defined child elements, so it must run before anything uses them.
            InitializeComponent();
        }

        public ICommand PDFPrintoutCommand
        {
            // Returns null until a command is bound or set.
            get => (ICommand)GetValue(PDFPrintoutCommandProperty);
            set => SetValue(PDFPrintoutCommandProperty, value);
        }

        public ICommand ReceiptPrintoutCommand
        {
            get => (ICommand)GetValue(ReceiptPrintoutCommandProperty);
            set => SetValue(ReceiptPrintoutCommandProperty, value);
        }

        /// <summary>
        /// Created without a default value, so each command starts as null.
        /// </summary>
        public static readonly BindableProperty PDFPrintoutCommandProperty = BindableProperty.Create(nameof(PDFPrintoutCommand), typeof(ICommand), typeof(TripSummaryDocumentPrintoutView));
        public static readonly BindableProperty ReceiptPrintoutCommandProperty = BindableProperty.Create(nameof(ReceiptPrintoutCommand), typeof(ICommand), typeof(TripSummaryDocumentPrintoutView));
    }
}
