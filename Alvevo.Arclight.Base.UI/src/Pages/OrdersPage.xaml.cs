using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.PageSegments;
using Alvevo.Arclight.Base.UI.Views.QuickActions;
using Alvevo.SharedLibrary.UI.Common;
using System.Resources;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Class that inherites from a <see cref="BaseSimpleContentPage{TViewModel}"/>
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Xamarin.Forms.Xaml.XamlFilePath("Pages/OrdersPage.xaml")]
    public partial class OrdersPage : BaseSimpleContentPage<OrdersViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OrdersPage"/> class.
        /// </summary>
        public OrdersPage()
        {
            // Loads the compiled XAML, which binds Title to the view model and sets the orders
            // segment as the whole content; the page has no layout until this runs.
            InitializeComponent();
        }
    }
}
