/*
 * Keeps the license collection for the customer overview details view and raises a property change
 * notification each time the collection is assigned, so bindings can refresh.
 */
using FFImageLoading;
using FFImageLoading.Work;
using Alvevo.Arclight.Base.Core.Models.Admin;
using Alvevo.Arclight.Base.UI.ViewModels.Essential.Views.Abstract;
using Alvevo.Arclight.Base.UI.Views.Base;
using Syncfusion.XForms.Buttons;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomerOverviewDetailsView : ContentView
    {
        #region Public Properties

        private ICollection<LicenseModel> _Licenses;
        public ICollection<LicenseModel> Licenses
        {
            get { return _Licenses; }
            set
            {
                _Licenses = value;
                // Fires on every assignment, even when the same collection is set again; adding or
                // removing items inside the collection raises no notification here.
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
