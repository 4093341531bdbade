/*
 * Registers the view's fourteen bindable properties once per type, before any instance is used, so
 * XAML and bindings can set them on each catalog view. Every property is two-way, so a change made
 * inside the view flows back to its binding source. Most only store a value that the view's other
 * members read. A few react when their value changes. Two push the new value straight into a child
 * control: the top bar content and the view-toggle button's visibility. Two others call their own
 * default-value creators and change handlers.
 */
using System.Linq.Expressions;
using Alvevo.Arclight.Base.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Entitites;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Alvevo.Arclight.Base.Core.Controller;
using Alvevo.Arclight.Base.Core.Entitites.Basic;
using Alvevo.Arclight.Base.Core.Enum;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Constant;
using Alvevo.Arclight.Base.UI.Helper;
using Alvevo.Arclight.Base.UI.Interface;
using Alvevo.Arclight.Base.UI.NativeInterface;
using Humanizer;
using ReactiveUI;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.SharedLibrary.Extensions;
using Syncfusion.XForms.BadgeView;
using Syncfusion.XForms.Buttons;
using Application = Xamarin.Forms.Application;
using Binding = Xamarin.Forms.Binding;
using BindingMode = Xamarin.Forms.BindingMode;
using ColumnDefinition = Xamarin.Forms.ColumnDefinition;
using Color = Xamarin.Forms.Color;
using ContentPage = Xamarin.Forms.ContentPage;
using DataTemplate = Xamarin.Forms.DataTemplate;
using Frame = Xamarin.Forms.Frame;
using Grid = Xamarin.Forms.Grid;
using GridLength = Xamarin.Forms.GridLength;
using OnIdiom = Xamarin.Forms.OnIdiom;
using RowDefinition = Xamarin.Forms.RowDefinition;
using ScrollView = Xamarin.Forms.ScrollView;
using SearchBar = Xamarin.Forms.SearchBar;
using StackLayout = Xamarin.Forms.StackLayout;


namespace Alvevo.Arclight.Base.UI.Pages.Catalogs
{
    public partial class PellaDexCatalogView : BaseSimpleContentView
    {
        static PellaDexCatalogView()
        {
            // Any new value that is not a View becomes null, which clears the top bar's content.
            // The cast of the bindable object cannot fail, because the property is registered only
            // for this view type.
            TopPlaceholderContentProperty =
                BindableProperty.Create(nameof(TopPlaceholderContent), typeof(View),
                    typeof(PellaDexCatalogView), null, BindingMode.TwoWay,
                    propertyChanged: (bindable, oldValue, newValue) => ((PellaDexCatalogView)bindable).topBarView.TopBarContent = newValue as View);

            ShowMenuButtonProperty =
                BindableProperty.Create(nameof(ShowMenuButton), typeof(bool),
                    typeof(PellaDexCatalogView), true, BindingMode.TwoWay);

            // When a defaultValueCreator is given, Xamarin.Forms calls it for each instance, and
            // its result takes the place of the fixed default of true. The change handler runs
            // only when the value actually changes.
            ShipmentMethodsAvailableProperty =
                BindableProperty.Create(nameof(ShipmentMethodsAvailable), typeof(bool),
                    typeof(PellaDexCatalogView), true, BindingMode.TwoWay, defaultValueCreator: ShipmentMethodsAvailableDefaultValueCreator,
                    propertyChanged:ShipmentMethodsAvailablePropertyChanged);

            // Follows the same pattern as ShipmentMethodsAvailable: a default creator that runs
            // for each instance and a separate handler that reacts to changes.
            LocationsAvailableProperty =
                BindableProperty.Create(nameof(LocationsAvailable), typeof(bool),
                    typeof(PellaDexCatalogView), true, BindingMode.TwoWay, defaultValueCreator: LocationAvailableDefaultValueCreator,
                    propertyChanged:LocationsAvailablePropertyChanged);

            ShoppingCartAvailableProperty =
                BindableProperty.Create(nameof(ShoppingCartAvailable), typeof(bool),
                    typeof(PellaDexCatalogView), true, BindingMode.TwoWay);

            // This is the only boolean flag here whose default is false, so the stock count button
            // is off unless a page turns it on.
            StockCountButtonAvailableProperty =
                BindableProperty.Create(nameof(StockCountButtonAvailable), typeof(bool),
                    typeof(PellaDexCatalogView), false, BindingMode.TwoWay);

            FilterButtonAvailableProperty =
                BindableProperty.Create(nameof(FilterButtonAvailable), typeof(bool),
                    typeof(PellaDexCatalogView), true, BindingMode.TwoWay);

            // The change callback does not fire for the default value. Until the property is first
            // changed, ButtonViewToggle keeps the visibility set in XAML. The unboxing cast is
            // safe because the property's type is bool.
            ViewToggleAvailableProperty =
                BindableProperty.Create(nameof(ViewToggleAvailable), typeof(bool),
                    typeof(PellaDexCatalogView), true, BindingMode.TwoWay,
                    propertyChanged: (bindable, oldValue, newValue) => ((PellaDexCatalogView)bindable).ButtonViewToggle.IsVisible = (bool)newValue);

            SortingAvailableProperty =
                BindableProperty.Create(nameof(SortingAvailable), typeof(bool),
                    typeof(PellaDexCatalogView), true, BindingMode.TwoWay);

            UserSelectionAvailableProperty =
                BindableProperty.Create(nameof(UserSelectionAvailable), typeof(bool), typeof(PellaDexCatalogView),
                    true, BindingMode.TwoWay);

            // The list and gallery templates default to null, so item appearance depends on the
            // page supplying a template for the view mode in use.
            ListItemTemplateProperty =
                BindableProperty.Create(nameof(ListItemTemplate), typeof(DataTemplate),
                    typeof(PellaDexCatalogView), null, BindingMode.TwoWay);

            GalleryItemTemplateProperty =
                BindableProperty.Create(nameof(GalleryItemTemplate), typeof(DataTemplate),
                    typeof(PellaDexCatalogView), null, BindingMode.TwoWay);

            // Holds popup content. It is a View with a default of null, like PopupWindowContent
            // below.
            PopupContentProperty =
                BindableProperty.Create(nameof(PopupContent), typeof(View), typeof(PellaDexCatalogView),
                    null, BindingMode.TwoWay);

            PopupWindowContentProperty =
                BindableProperty.Create(nameof(PopupWindowContent), typeof(View), typeof(PellaDexCatalogView),
                    null, BindingMode.TwoWay);
        }
    }
}
