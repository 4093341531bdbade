/*
 * Builds one supplier card entirely in code: a 32 by 32 cached logo inside a border, then the
 * supplier name and user name labels, all placed in a Grid styled from this view's resource
 * dictionary. The bindings set no source, so each card shows whatever item becomes its binding
 * context.
 */
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using Syncfusion.ListView.XForms;
using Alvevo.Arclight.Base.Core.Extensions.Alvevo;
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.View.Cells;
using Alvevo.Arclight.Base.UI.Views.Templates;
using System.Reactive.Disposables;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePageSegmentView : BaseSimpleContentView
    {
        public HomePageSegmentView()
        {
            // Must run before LoadDataTemplate, because that method reads styles from the
            // resources loaded here, and a missing key makes the dictionary indexer throw.
            InitializeComponent();
        }

        /// <summary>
        /// Builds new controls on every call, so no two cards share instances.
        /// </summary>
        private object LoadDataTemplate()
        {
            var supplierLogo = new CachedImage {
                Style = (Style)this.Resources["FFImageSize"],
                WidthRequest = 32,
                HeightRequest = 32,
            };
            supplierLogo.SetBinding(CachedImage.SourceProperty, new Binding{ Path="SupplierLogoUrl"});

            var supplierName = new Label{
                Margin=new Thickness(0),
                Padding=new Thickness(0),
                Style=(Style)Resources["SupplierName"],
            };
            supplierName.SetBinding(Label.TextProperty, new Binding{ Path="SupplierName"});

            var supplierUser = new Label{
                Style=(Style)Resources["SupplierUser"],
            };
            supplierUser.SetBinding(Label.TextProperty, new Binding{ Path="UserFullName"});

            // Padding is left 4, top 0, right 4, bottom 20, leaving 20 units below the labels.
            return new Grid {
                Padding = new Thickness(4, 0, 4, 20),
                Style = (Style)this.Resources["SupplierFrame"],
                Children ={
                    new Syncfusion.XForms.Border.SfBorder {
                        Margin = new Thickness(0, 0, 0, 4),
                        HorizontalOptions = LayoutOptions.Center,
                        Style = (Style)Resources["SFBorderImage"],
                        Content = supplierLogo,
                    },
                    supplierName,
                    supplierUser
                },
            };
        }

    }
}
