/*
 * Builds the suppliers popup body in code as a stack bound to a SuppliersPopupItemViewModel,
 * holding two supplier options. Each option binds its visibility, logo and name through paths
 * relative to that popup view model. A tap sends that supplier to the ancestor NewHomeViewModel's
 * SelectSupplierCommand.
 */
using ReactiveUI;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewHomePageSegmentView : BaseSimpleContentView
    {
        private View CreateSuppliersPopupContent(SuppliersPopupItemViewModel suppliersPopup)
        {
            // Setting BindingContext here lets each child binding resolve paths such as
            // "SupplierOne.Name" against the popup view model.
            var content = new StackLayout { BindingContext = suppliersPopup };
            content.Children.Add(CreateSupplierOption(nameof(SuppliersPopupItemViewModel.IsSupplierOneVisible), nameof(SuppliersPopupItemViewModel.SupplierOne)));
            content.Children.Add(CreateSupplierOption(nameof(SuppliersPopupItemViewModel.IsSupplierTwoVisible), nameof(SuppliersPopupItemViewModel.SupplierTwo)));
            return content;
        }

        private static View CreateSupplierOption(string visibilityPath, string supplierPath)
        {
            var logo = new Image();
            logo.SetBinding(Image.SourceProperty, supplierPath + "." + nameof(SupplierItemViewModel.LogoUrl));

            var name = new Label();
            name.SetBinding(Label.TextProperty, supplierPath + "." + nameof(SupplierItemViewModel.Name));

            var option = new StackLayout();
            option.SetBinding(IsVisibleProperty, visibilityPath);
            option.Children.Add(logo);
            option.Children.Add(name);

            var tap = new TapGestureRecognizer();
            // The command is on an ancestor's view model, so the relative source searches up the
            // visual tree for a NewHomeViewModel binding context instead of the popup view model.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(NewHomeViewModel.SelectSupplierCommand),
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NewHomeViewModel))));
            // The bare path passes the whole supplier object, e.g. SupplierTwo, as the command
            // parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, supplierPath);
            option.GestureRecognizers.Add(tap);

            return option;
        }
    }
}
