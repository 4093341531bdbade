/*
 * Every 100 milliseconds, for each cart item with batches, re-adjusts the layout height of the
 * last item in its batch barcode lists, covering base-mode and guided-mode lists. The subscription
 * is tied to the lifetime disposable of Data, so polling stops once that is disposed.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Views.CustomViews;
using MvvmCross.UI;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockOperationCartPageSegmentView : BaseSimpleContentView
    {
        public StockOperationCartPageSegmentView()
        {
            // Interval ticks arrive on a background scheduler, so the synchronization context
            // captured here at construction moves each layout adjustment back to the constructing
            // thread.
            Observable.Interval(TimeSpan.FromSeconds(0.1d))
                .ObserveOn(SynchronizationContext.Current)
                .Where(_ => Data?.ProductCartItems != null)
                .Subscribe(_ =>
                {
                    foreach (var item in Data.ProductCartItems)
                    {
                        if (!item.HasBatches) continue;
                        AdjustLastBarcodeListItemLayoutHeight(item.BaseModeBatchBarcodeList);
                        AdjustLastBarcodeListItemLayoutHeight(item.GuidedModeBatchBarcodeList);
                    }

                    // Guided-mode items are walked as well, but only their guided-mode list is
                    // adjusted.
                    foreach (var item in Data.GuidedModeProductCartItems)
                    {
                        if (!item.HasBatches) continue;
                        AdjustLastBarcodeListItemLayoutHeight(item.GuidedModeBatchBarcodeList);
                    }
                })
                .AddTo((IDisposable)Data.LifeTimeDefinedDisposable);
        }
    }
}
