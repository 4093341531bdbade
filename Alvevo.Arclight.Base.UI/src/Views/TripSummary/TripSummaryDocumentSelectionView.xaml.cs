/*
 * A Xamarin.Forms content view that exposes a command and a list of selection item view models as
 * bindable properties, so a host page can bind both; the constructor loads its layout from
 * compiled XAML.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.TripSummary
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSummaryDocumentSelectionView : ContentView
    {

        /// <summary>
        /// Defaults to OneWay, so the command flows from the binding source into the view only; it
        /// stays null until bound.
        /// </summary>
        public static readonly BindableProperty PrintoutCommandProperty = BindableProperty.Create(
            propertyName: "PrintoutCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(TripSummaryDocumentSelectionView),
            defaultValue: default(ICommand),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to TwoWay, so assigning a different list on the view writes that list back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty TripSummarySelectionProperty = BindableProperty.Create(
            propertyName: "TripSummarySelection",
            returnType: typeof(IList<TripSummarySelectionItemViewModel>),
            declaringType: typeof(TripSummaryDocumentSelectionView),
            defaultValue: default(IList<TripSummarySelectionItemViewModel>),
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Bindings set the BindableProperty directly and skip this wrapper, so logic added here
        /// would not run for bound values.
        /// </summary>
        public ICommand PrintoutCommand
        {
            get { return (ICommand)GetValue(PrintoutCommandProperty); }
            set { SetValue(PrintoutCommandProperty, value); }
        }

        public IList<TripSummarySelectionItemViewModel> TripSummarySelection
        {
            get { return (IList<TripSummarySelectionItemViewModel>)GetValue(TripSummarySelectionProperty); }
            set { SetValue(TripSummarySelectionProperty, value); }
        }


        public TripSummaryDocumentSelectionView()
        {
            // Builds the element tree from the compiled XAML, and must run before any named child
            // element is used.
            this.InitializeComponent();
        }
    }
}
