/*
 * Builds the control from its XAML, then pairs five of its properties with properties of an add-on
 * item through one binding helper.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls;

public partial class BoCheckoutAddonsControl : ContentView
{
    #region Lifecycle
    public BoCheckoutAddonsControl()
    {
        InitializeComponent();

        // Each call pairs a property chosen by the first lambda with one chosen by the second,
        // after InitializeComponent has created the XAML-defined elements.
        this.BindCheckoutAddonItem(c => c.IsVisible, v => v.IsVisible);
        this.BindCheckoutAddonItem(c => c.TranslatedKey, v => v.Title);
        this.BindCheckoutAddonItem(c => c.RequiredText, v => v.RequiredText);
        this.BindCheckoutAddonItem(c => c.SelectCustomerCommand, v => v.Command);
        this.BindCheckoutAddonItem(c => c.SelectedText, v => v.Status);
    }
    #endregion
}
