namespace Alvevo.Arclight.Base.UI.Pages
{
    using Alvevo.Arclight.Base.Core.ViewModels;
    using ReactiveUI;
    using Syncfusion.XForms.ProgressBar;

    /// <summary>
    /// Represents the page that lists the inventory orders of a location.
    /// </summary>
    /// <seealso cref="BaseContentPage{T}" />
    public partial class InventoryOrdersPage : BaseContentPage<InventoryOrdersViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryOrdersPage"/> class.
        /// </summary>
        public InventoryOrdersPage()
        {
            // Builds the controls declared in the XAML; the page's bindings and named elements
            // exist only after this call, so code relying on them must follow it.
            this.InitializeComponent();
        }
    }
}
