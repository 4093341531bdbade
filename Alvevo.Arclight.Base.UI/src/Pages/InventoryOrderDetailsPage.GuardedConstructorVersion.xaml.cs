/*
 * Loads the page's compiled XAML, then binds the view model to This when one is available.
 */
using System;
using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Buttons;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Resources;
using Syncfusion.XForms.TabView;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        #region Constructor

        public InventoryOrderDetailsPage()
        {
			try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // Rethrows unchanged, so a XAML load failure aborts construction and the binding
                // step never runs.
                throw;
            }

            // With no view model, the binding context is left as it is instead of being set to
            // null.
            if (ViewModel != null)
            {
                This.BindingContext = ViewModel;
            }
        }

        #endregion
    }
}
