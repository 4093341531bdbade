/*
 * A pull-to-refresh view, built from compiled XAML, that carries a bindable EmptyText string for
 * its markup to show.
 */
using Alvevo.Arclight.Base.UI.Views.ThemeThumbs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyView : RefreshView
    {
        /// <summary>
        /// No default value is given, so EmptyText is null until set or bound.
        /// </summary>
        public static readonly BindableProperty EmptyTextProperty =
            BindableProperty.Create(nameof(EmptyText), typeof(string), typeof(EmptyView));

        public string EmptyText {
            get { return (string)GetValue(EmptyTextProperty); }
            set { SetValue(EmptyTextProperty, value); }
        }

        public EmptyView()
        {
            InitializeComponent();
        }
    }

}
