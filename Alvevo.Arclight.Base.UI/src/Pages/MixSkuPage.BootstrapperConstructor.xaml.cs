using Alvevo.Arclight.Base.Core.ValueConverters;
using Alvevo.Arclight.Base.UI.Contentviews;
using Alvevo.Arclight.Base.UI.DataTemplates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Code behind for Mixed SKU Page
    /// </summary>
    public partial class MixSkuPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MixSkuPage"/> class.
        /// </summary>        
        public MixSkuPage()
        {
            // The view model is assigned first so that the command setup and the XAML loaded
            // afterwards can use it.
            ViewModel = CreateViewModelFromBootStrapper();

            InitializeCommands();
            // The XAML is loaded last, after the view model and commands are set up.
            InitializeComponent();                        
        }
    }
}
