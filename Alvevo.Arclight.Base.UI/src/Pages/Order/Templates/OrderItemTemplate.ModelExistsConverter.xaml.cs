namespace Alvevo.Arclight.Base.UI.Pages.Order.Templates;

#region Using Directives

using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.UI.Enums;
using Alvevo.Arclight.Base.UI.Extensions;
using Alvevo.Arclight.Base.UI.Pages.Order.Dialogs;
using Xamarin.CommunityToolkit.Markup;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IContainer = Xamarin.Forms.Internals.IContainer;

#endregion

/// <summary>
/// Represents the order item template.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OrderItemTemplate : ContentView
{
    #region i. Local Properties

    /// <summary>
    /// Defines the model exists converter.
    /// </summary>
    /// <returns>The model exists converter<br />
    /// IValueConverter.</returns>
    private static IValueConverter ModelExistsConverter() =>
        new FuncConverter<ShipmentModel>(e =>
            e.IsNotNullOrDefault());
    #endregion
}
