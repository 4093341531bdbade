/*
 * Keeps a segmented control of document groups in step with the view model's selected group index
 * while the view is active. On activation it fills the control from the group names and the stored
 * index. It then follows three sources: state changes set the index on both the view model and the
 * control, user picks set it only on the view model, and a visibility flag is copied onto the
 * customer details control. Each subscription is added to the activation's disposable, so it ends
 * when the view deactivates.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.UI.Views.Controls;
using Syncfusion.XForms.Buttons;
using Autofac;
using Xamarin.Forms.DebugRainbows;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core;
using System.Reactive.Disposables;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.XamForms;
using Essential.Reactive.Extensions;
using Splat;
using Xamarin.Forms.StateSquid;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class OrdersPageSegmentView : BaseSimpleContentView
    {
        CompositeDisposable OrdersPageDisposable = new CompositeDisposable();

        public OrdersPageSegmentView()
        {
            InitializeComponent();

            this.WhenActivated(OrdersPageDisposable =>
            {
                //if someone passes a empty collection to this property, this throws
                var segmentedControlItems = ViewModel.DocumentViewGroupNames.Cast<object>().ToList();
                // Each group object is shown by its Name property.
                documentsSegmentedControl.DisplayMemberPath = "Name";
                documentsSegmentedControl.ItemsSource = segmentedControlItems;
                // Set after ItemsSource so the index refers to the items just loaded.
                documentsSegmentedControl.SelectedIndex = ViewModel.SelectedDocumentViewGroupIndex;

                //have to use switch case here, since addactions with parms is null when you have a onenumtransition.  And when you have a oneentrytransition, and no parms, the OnEntry triggers
                ViewModel.WhenAnyValue(x => x.CurrentState)
                       .EnsureMainThread()
                       .Subscribe(state =>
                       {
                           switch (state)
                           {
                               // Freshly loaded orders reapply the stored index and move the
                               // control to match it.
                               case State e when e.Equals(ViewModel.CurrentState.JustLoadedOrders):
                                   ShowDocumentSegment(ViewModel.SelectedDocumentViewGroupIndex, true);
                                   break;
                               case State e when e.Equals(ViewModel.CurrentState.AfterSearchOrders):
                                   // After a search the selection resets to the first group, so
                                   // index 0 goes to both the view model and the control.
                                   ShowDocumentSegment(0, true);
                                   break;
                           }
                       })
                       .DisposeWith(OrdersPageDisposable);

                //segmented control required to make this complicated because of a visual error
                documentsSegmentedControl
                    .Events()
                    .SelectionChanged
                    .Select(x => x.NewValue)
                    .Cast<int>()
                    .EnsureMainThread()
                    .Subscribe(selectedIndex =>
                    {
                        // The control already shows the index the user picked, so only the view
                        // model is updated.
                        ShowDocumentSegment(selectedIndex, false);
                    })
                    .DisposeWith(OrdersPageDisposable);

                // WhenAnyValue emits the current value on subscription, so the control gets the
                // flag at once and again on each change.
                ViewModel.WhenAnyValue(x => x.IsToggleProductHistoryVisible)
                    .EnsureMainThread()
                    .Subscribe(x => customerDetails.IsToggleProductHistoryVisible = x)
                    .DisposeWith(OrdersPageDisposable);

            });
        }
        /// <summary>
        /// Writes the index to the view model and, when shouldSetUI is true, also moves the control
        /// to that index.
        /// </summary>
        private void ShowDocumentSegment(int segmentIndex, bool shouldSetUI)
        {
            ViewModel.SelectedDocumentViewGroupIndex = segmentIndex;
            if (shouldSetUI)
                documentsSegmentedControl.SelectedIndex = segmentIndex;
        }
    }
}
