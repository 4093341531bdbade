/*
 * A reusable content view with compiled XAML that exposes one finished-good item view model
 * through a bindable property, so a template can bind the item it displays.
 */
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductCatalogItemView : ContentView
	{
        /// <summary>
        /// Registered with default options, so the value starts as null and binds one-way until
        /// FinishGood is set or bound.
        /// </summary>
        public static readonly BindableProperty FinishGoodProperty =
       BindableProperty.Create(nameof(FinishGood), typeof(IFinishGoodItemViewModel), typeof(ProductCatalogItemView));
        /// <summary>
        /// Backed by FinishGoodProperty through GetValue and SetValue, so code assignment and XAML
        /// binding share the same stored value.
        /// </summary>
        public IFinishGoodItemViewModel FinishGood
        {
            get { return (FinishGoodItemViewModel)GetValue(FinishGoodProperty); }
            set { SetValue(FinishGoodProperty, value); }
        }

        public ProductCatalogItemView ()
		{
			// Builds the elements declared in the XAML, and must run before any named element is
			// used.
			InitializeComponent ();
		}

        private void listView_ScrollStateChanged(object sender, Syncfusion.ListView.XForms.ScrollStateChangedEventArgs e)
        {
        }
    }
}
