using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Models;
using ReactiveUI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewBatchPage : BaseContentPage<NewBatchViewModel>
    {
        public NewBatchPage()
        {
            InitializeComponent();

            // input from a barcoder thats assumed to behave like a keyboard
            this.PlantTagEntry.Events().Completed.InvokeCommand(this.VM.PlantTagScannedCM);
            this.PlantTagEntry.Events().Focused.Subscribe(_ => this.PlantTagEntry?.CursorToEnd());

            // deal with scanning new batch tag - we want explicit button push here I think
            this.BatchEntry.Events().Completed.InvokeCommand(this.VM.RetrieveContainerCM);

            // deal with the focus events; yes I appreciate this is hardcoded
            this.VolumeEntry.Events().Completed.Subscribe(_ => this.AssignButton.Focus());
            // Focusing the complete button hands focus straight to the barcode entry.
            this.BtnCompleteBatch.Events().Focused.Subscribe(_ => this.BarcodeEntry.Focus());
            this.BtnCompleteBatch.Events().Completed.Subscribe(async _ => await CompleteButtonFocused());

            this.BatchView.ItemTapped += async (_, e) =>
            {
                // Taps on anything that is not a BatchItem are ignored.
                if (!(e.Item is BatchItem b)) { return; }
                // SfListView can raise ItemTapped without a real tap, reporting a negative index,
                // so only taps with an index of 0 or more open a batch.
                if (e.ItemIndex < 0) { return; } // sfListView auto tap

                await this.VM.ShowBatchCM.Execute(b);
                // The cursor goes to the end of the batch entry so the next scan appends after the
                // shown text.
                this.BatchEntry?.CursorToEnd();
            };
        }

        private async Task CompleteButtonFocused()
        {
            // if we're the newbatch
            if (this.VM.NewBatch && this.VM.Batches.Any())
            {
                // Confirmation is asked only for a new batch that already holds entries; otherwise
                // completing does nothing.
                var ret = await CommonUserDialogs.Instance.ConfirmAsync(
                    "All results entered for this batch will be saved and a new batch created." +
                    " Assigned cuttings will be uploaded.");

                // The first batch is shown whether or not the user confirmed, so a cancel still
                // returns to it.
                await this.VM.ShowBatchCM.Execute(this.VM.Batches[0]);
                // will kick off with assigned rows so upload can be issued.
                // only return true once we get to the completed state.

                if (ret)
                {
                    // execute begin batch to start cycle.
                    this.VM.NewBatchCommand.Execute().Subscribe();
                }
            }
        }
    }
}
