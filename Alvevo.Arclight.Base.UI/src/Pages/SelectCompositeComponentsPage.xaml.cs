/*
 * Code-behind for a XAML page typed to SelectCompositeComponentsViewModel through BaseContentPage,
 * adding no logic beyond building its view.
 */
using System.Reactive.Subjects;
using Alvevo.Arclight.Base.Core.ViewModels;
using Essential.Resources;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Events;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectCompositeComponentsPage : BaseContentPage<SelectCompositeComponentsViewModel>
    {
        #region Fields

        #endregion

        public SelectCompositeComponentsPage()
        {
            // Builds the controls declared in the page's XAML, compiled ahead of time per the
            // XamlCompilation attribute; named elements stay unset until this returns.
            InitializeComponent();
        }

        #region Private methods

        #endregion
    }
}
