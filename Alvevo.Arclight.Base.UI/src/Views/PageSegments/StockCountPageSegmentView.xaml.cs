/*
 * A Xamarin.Forms content view whose layout comes from its compiled XAML, exposing one bindable
 * flag, HideBackButton, so a host page can set or bind it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockCountPageSegmentView : ContentView
    {
        /// <summary>
        /// Defaults to false, so the flag is off unless set or bound.
        /// </summary>
        public static readonly BindableProperty HideBackButtonProperty = BindableProperty.Create(nameof(HideBackButton), typeof(bool), typeof(StockCountPageSegmentView), false);
        public bool HideBackButton
        {
            get
            {
                return (bool)GetValue(HideBackButtonProperty);
            }
            set
            {
                SetValue(HideBackButtonProperty, value);
            }
        }

        public StockCountPageSegmentView()
        {
            // Builds the child elements declared in the XAML.
            InitializeComponent();
        }
    }
}
