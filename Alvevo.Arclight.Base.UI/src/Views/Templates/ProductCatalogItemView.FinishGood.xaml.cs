/*
 * Gives this catalog item template a bindable FinishGood property, so a finish-good item view
 * model can be bound into it from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Xamarin.CommunityToolkit.Extensions;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{    
	  [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductCatalogItemView : ContentView
	{
		public IFinishGoodItemViewModel FinishGood
		{
            // Reads the value from the bindable property store and returns null until something
            // sets it, because the property has no default value.
            get { return (IFinishGoodItemViewModel)this.GetValue(FinishGoodProperty); }
            set { SetValue(FinishGoodProperty, value); }
		}

        public static readonly BindableProperty FinishGoodProperty =
          BindableProperty.Create(nameof(FinishGood), typeof(IFinishGoodItemViewModel), typeof(EditFinishGoodItemView));
    }
}
