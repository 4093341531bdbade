/*
 * Lets the user pick a batch number from a list supplied in the navigation parameter, or type a
 * new one, and closes with the choice as the result. Initialize builds the list, adds an entry
 * that stands for no batch, and marks the item matching the preselected number. A preselected
 * number missing from the list is put into the new-number field instead. Tapping an item and the
 * add command both go through SelectBatchNumber, which turns the no-batch entry into null before
 * closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.Core.ViewModels.Results;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class BatchesViewModel : BaseViewModel<BatchesParameter, BatchesResult>
    {
        bool isNewBatchNumberSelected;
        ObservableCollection<BatchItemViewModel> items = new ObservableCollection<BatchItemViewModel>();
        string newBatchNumber;

        public bool CanAddNewBatchNumber => !string.IsNullOrWhiteSpace(NewBatchNumber);

        public bool IsNewBatchNumberSelected {
            get => isNewBatchNumberSelected;
            set {
                if (isNewBatchNumberSelected == value)
                    return;
                isNewBatchNumberSelected = value;
                RaisePropertyChanged(() => IsNewBatchNumberSelected);
            }
        }

        public ObservableCollection<BatchItemViewModel> Items {
            get => items;
            set {
                if (Equals(Items, value))
                    return;
                items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public string NewBatchNumber {
            get => newBatchNumber;
            set {
                if (string.Equals(newBatchNumber, value, StringComparison.Ordinal))
                    return;
                newBatchNumber = value;
                // The command is a new instance on each read, so raising its change makes the
                // binding fetch one whose CanExecute sees the current text.
                RaisePropertyChanged(() => CanAddNewBatchNumber);
                RaisePropertyChanged(() => AddNewBatchNumberCommand);
                RaisePropertyChanged(() => NewBatchNumber);
            }
        }

        public override string Title => AppResource.SelectBatch;

        public ICommand AddNewBatchNumberCommand =>
           new Command(async () => await AddNewBatchNumberAsync(), () => CanAddNewBatchNumber);

        public ICommand SelectItemCommand =>
            new Command<ItemTappedEventArgs>(async (item) => await SelectItemAsync(item));

        public override Task Initialize()
        {
            RunInBackground(() => {
                // Blank and whitespace entries are dropped, and a null list becomes an empty one,
                // so the no-batch entry is added in every case.
                var possibleBatchNumbers = (IList<string>)InitialParameter.PossibleBatchNumbers?
                    .Where(batchNumber => !string.IsNullOrWhiteSpace(batchNumber))
                    .ToList() ?? new List<string>();
                possibleBatchNumbers.Insert(0, AppResource.Empty);

                // Sorting places every entry by BatchNumber, the no-batch entry included.
                Items = possibleBatchNumbers
                    .Select(ToBatchItemViewModel)
                    .OrderBy(i => i.BatchNumber)
                    .ToObservableCollection();

                var selectedBatchNumber = InitialParameter.SelectedBatchNumber;
                // Example: possible [B2, " ", A1] and selected C9 give the items A1, B2 and the
                // no-batch entry with none selected, while C9 goes to NewBatchNumber and
                // IsNewBatchNumberSelected becomes true. The check runs after the no-batch entry
                // was inserted, so a selection equal to its text counts as listed.
                if (!string.IsNullOrWhiteSpace(selectedBatchNumber) &&
                    !possibleBatchNumbers.Contains(selectedBatchNumber)) {
                    IsNewBatchNumberSelected = true;
                    NewBatchNumber = selectedBatchNumber;
                }
            }, false, false);
            return Task.CompletedTask;
        }
        public override Task ReloadAsync() {
            return Task.CompletedTask;
        }

        BatchItemViewModel ToBatchItemViewModel(string batchNumber) => new BatchItemViewModel {
            BatchNumber = batchNumber,
            IsSelected = batchNumber == InitialParameter.SelectedBatchNumber
        };

        async Task AddNewBatchNumberAsync() {
            await SelectBatchNumber(NewBatchNumber);
        }

        async Task SelectBatchNumber(string batchNumber)
        {
            // Comparing with the resource text maps the no-batch entry back to null, so the caller
            // receives null for no batch; a typed number equal to that text is mapped the same
            // way.
            if (batchNumber == AppResource.Empty) {
                batchNumber = null;
            }

            // Closing hands the result to whichever view model opened this one and awaited it.
            await Navigation.Close(this, new BatchesResult
            {
                BatchNumber = batchNumber
            });
        }

        Task SelectItemAsync(ItemTappedEventArgs item) => SelectItemAsync(item.ItemData as BatchItemViewModel);

        async Task SelectItemAsync(BatchItemViewModel item)
        {
            await SelectBatchNumber(item.BatchNumber);
        }
    }
}
