/*
 * Adds a bindable BatchItem to the line-item view and builds a small form that edits that item's
 * batch number and count in place through two-way bindings.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.UI.Common;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditInventoryOrderLineItemView : ContentView
    {
        /// <summary>
        /// Registered as a bindable property so BatchItem can be set or bound from XAML; the
        /// default is null.
        /// </summary>
        public static readonly BindableProperty BatchItemProperty =
            BindableProperty.Create(nameof(BatchItem), typeof(BatchItem), typeof(EditInventoryOrderLineItemView), default(BatchItem));
        public BatchItem? BatchItem
        {
            get => (BatchItem?)GetValue(BatchItemProperty);
            set => SetValue(BatchItemProperty, value);
        }

        /// <summary>
        /// Uses the BatchItem value at call time as the stack's context, so a layout already built
        /// keeps editing the old item after the property changes.
        /// </summary>
        private View CreateBatchItemLayout()
        {
            var batchNumberEntry = new Entry();
            // The entries inherit the item from the stack's context, so these paths name members
            // of BatchItem.
            batchNumberEntry.SetBinding(Entry.TextProperty, nameof(Core.Models.Alvevo.BatchItem.BatchNumber), BindingMode.TwoWay);

            var countEntry = new Entry { Keyboard = Keyboard.Numeric };
            countEntry.SetBinding(Entry.TextProperty, nameof(Core.Models.Alvevo.BatchItem.Count), BindingMode.TwoWay);

            return new StackLayout
            {
                BindingContext = BatchItem,
                Children = { batchNumberEntry, countEntry }
            };
        }
    }
}
