/*
 * Registers a bindable property through which a view model implementing IFinishGoodItemViewModel
 * can be bound to this content view.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Interfaces;
using Alvevo.SharedLibrary;
using Alvevo.SharedLibrary.Enums;
using Alvevo.SharedLibrary.Models;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditFinishGoodItemView : ContentView
    {
        /// <summary>
        /// The default value is null, and the binding mode defaults to two-way, so a binding that
        /// sets no mode also writes changes back to its source.
        /// </summary>
        public static readonly BindableProperty EditedItemProperty =
        BindableProperty.Create(nameof(EditedItem), typeof(IFinishGoodItemViewModel), typeof(EditFinishGoodItemView), null, BindingMode.TwoWay);

        public IFinishGoodItemViewModel EditedItem { get; set; }
    }
}
