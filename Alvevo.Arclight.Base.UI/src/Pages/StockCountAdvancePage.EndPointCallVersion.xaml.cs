/*
 * Connects the stock count page's controls to its view model. The constructor hooks up the search
 * close action and the list's item appear and disappear callbacks. The overridden hooks start
 * loading, map busy flags onto the lists and route scanned codes. A reset or a submitted search
 * text clears the search.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.UI.Extensions;
using Alvevo.Arclight.Base.UI.Cells;
using Alvevo.Arclight.Base.UI.Templates.Search;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Helpers;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class StockCountAdvancePage : BaseContentPage<StockCountAdvanceViewModel>
    {
        public override string PageTitle => ViewModel.FormTitle;

        public StockCountAdvancePage()
        {
            InitializeComponent();
            cbSearch.CloseHandler = async () => await SearchExpander.Close();
            listView.ItemWillAppearHandler = listView_ItemWillAppear;
            listView.ItemWillDisappearHandler = listView_ItemWillDisappear;
        }

        protected override void CallMethod()
        {
            // Load gets the page itself as its parameter, and no load happens when no view model
            // is bound.
            ViewModel?.Load.Execute(this);
        }

        protected override void InitXamControls()
        {
            // Done marks all three lists busy, adding marks the source list and deleting marks the
            // target list. With only add true, the result is (true, false, false).
            this.WhenAnyValue(vm => vm.IsBusyAddItem, vm => vm.IsBusyDeleteItem, vm => vm.IsBusyDone)
                .Subscribe(x => (lvSourceLoc.IsBusy, lvTargetLoc.IsBusy, listView.IsBusy) = (x.Item1 || x.Item3, x.Item2 || x.Item3, x.Item3));

            this.WhenAnyValue(vm => vm.ProductToSearch)
                .Subscribe(x => NotifySbp(x));

            this.WhenAnyValue(vm => vm.VisibilityProductTrail)
                .Subscribe(x => SetListViewSortReorder(x));

            scannerView.OnScanned += ScannerView_OnScanned;
        }

        protected override void EndPointCall()
        {
            // Subscribe with no handler is what activates this pipeline.
            this.WhenAnyObservable(vm => vm.ViewModel.Reset, vm => vm.ViewModel.SbpTextSubmit)
                .Do(x => ClearSearch())
                .Subscribe();
        }

        void listView_ItemWillAppear(object sender, ItemAppearingEventArgs e)
        {
            // Reorders only while editing, and only for a trail item appearing at UpIndex. The
            // returned task is discarded.
            if (!ViewModel.ProductTrail.IndexOf((ProductCheckItemViewModel)e.ItemData).Equals(-1) && e.Index.Equals(ViewModel.UpIndex) && ViewModel.Edit)
                _ = listView.ExecuteSortReorderItemWillAppear(e, ViewModel.ShowQty);
        }

        void listView_ItemWillDisappear(object sender, ItemDisappearingEventArgs e)
        {
            // ReactiveCommand.Execute returns a cold observable, so Subscribe is what runs the
            // command.
            ViewModel?.CloseEnsureQtyFormCommand.Execute(null).Subscribe();
        }

        void ScannerView_OnScanned(object sender, string e)
        {
            // Scans that arrive while one is in progress are dropped, not queued.
            if (!ViewModel.IsBusyProcessScan && !ViewModel.ScanInProgress)
                ViewModel.ScanCommand.Execute(e).Subscribe();
        }
    }
}
