/*
 * Code-behind for a trip summary page in which two Syncfusion segmented button groups choose a
 * document type and a list shows that type's documents for the current trip. Picking a segment
 * loads the list, and picking a list entry opens that document's PDF in an external app. Both
 * handlers share ViewModel.SelectedValue, so a list tap opens a PDF from whichever folder belongs
 * to the segment chosen last.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.Buttons;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.UI.Helper;
using Syncfusion.Licensing;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSummaryDetailPage : BaseContentPage<TripSummaryDetailViewModel>
    {
        public TripSummaryDetailPage()
        {
            InitializeComponent();

            // These casts throw in the constructor if a resource key is absent or holds a value of
            // another type.
            ViewModel.OrderBgColor = (Color)Application.Current.Resources["TabkOrderColor"];
            ViewModel.InvoiceBgColor = (Color)Application.Current.Resources["TabkInvoiceColor"];
            ViewModel.ReturnBgColor = (Color)Application.Current.Resources["TabkSalesReturnColor"];
            ViewModel.PaymentBgColor = (Color)Application.Current.Resources["TabkPaymentColor"];
            ViewModel.CurrSymbolFontSize = (double)Application.Current.Resources["MediumLargerLabelFontSize"];
            ViewModel.DocTitleFontSize = (double)Application.Current.Resources["MediumPlusFontSize"];
            ViewModel.TotalTitleFontSize = (double)Application.Current.Resources["MediumSmallerFontSize"];

            this.This = this;

            // Both button groups share one handler, so the branch taken depends only on the chosen
            // segment's text, not on which group raised the event.
            btnSummary.SelectionChanged += SelectionChanged;
            btnDoc.SelectionChanged += SelectionChanged;
            listDoc.SelectionChanged += MessageList_SelectionChanged;
        }

        private async void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<string> lt = new List<string>();
            // Clearing the list first stops the previous type's documents from showing while the
            // new list loads.
            listDoc.ItemsSource = null;
            lt = null;
            ViewModel.SelectedValue = e.NewItem.Value.ToString();
            if (ViewModel.SelectedValue == AppResource.txtSalesInvoiceLbl)
            {
                ViewModel.DocumentViewIndex = 0;
                // The lookup runs off the UI thread, and lt is read inside the task so the list is
                // assigned after the await rather than from the worker.
                await Task.Run(() =>
                {
                    ViewModel.GetDocList(CommonHelper.InitialParameter.TripID, "Sales Invoice");
                    lt = ViewModel.DocumentListSource;
                });
                listDoc.ItemsSource = lt;
            }
            else if (ViewModel.SelectedValue == AppResource.txtSalesReturnLbl)
            {
                ViewModel.DocumentViewIndex = 0;
                await Task.Run(() =>
                {
                    ViewModel.GetDocList(CommonHelper.InitialParameter.TripID, "Sales Return");
                    lt = ViewModel.DocumentListSource;
                });
                listDoc.ItemsSource = lt;
            }
            else if (ViewModel.SelectedValue == AppResource.txtPaymentLbl)
            {
                ViewModel.DocumentViewIndex = 0;
                await Task.Run(() =>
                {
                    ViewModel.GetDocList(CommonHelper.InitialParameter.TripID, "Payment");
                    lt = ViewModel.DocumentListSource;
                });
                listDoc.ItemsSource = lt;
            }
            else
            {
                // Any segment other than the three document labels switches to the summary view
                // and leaves the list empty.
                ViewModel.DocumentViewIndex = 1;
            }
        }

        private async void MessageList_SelectionChanged(object sender, Syncfusion.SfListView.XForms.ItemSelectionChangedEventArgs e)
        {
            try
            {
                string url;
                // With no added item, such as on a deselection, item is empty and the URL ends in
                // "/.pdf".
                var item = e.AddedItems != null && e.AddedItems.Count > 0 ? e.AddedItems[0].ToString() : string.Empty;
                // These cases match literal English names, not the AppResource labels used above,
                // and any unmatched value falls through to the receipt folder; for example "Sales
                // Return" with item R1 gives the prefix plus "RETURNORDER/R1.pdf".
                switch (ViewModel.SelectedValue)
                {
                    case "Sales Invoice":
                        url = AppSetting.LicenseKeyString + "SALESINVOICE/" + item + ".pdf";
                        await Launcher.OpenAsync(new System.Uri(url));
                        break;
                    case "Sales Return":
                        url = AppSetting.LicenseKeyString + "RETURNORDER/" + item + ".pdf";
                        await Launcher.OpenAsync(new System.Uri(url));
                        break;
                    case "Payment":
                    default:
                        url = AppSetting.LicenseKeyString + "COLLECTRECEIPT/" + item + ".pdf";
                        await Launcher.OpenAsync(new System.Uri(url));
                        break;
                    
                }
            }
            catch (Exception)
            {
                // A malformed URI or a launch failure both end here, so every failure shows the
                // same alert.
                ViewModel.ShowAlert(AppResource.txtMessageLbl);
            }
        }
    }
}
