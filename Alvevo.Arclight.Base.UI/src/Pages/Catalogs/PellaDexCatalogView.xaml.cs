/*
 * A catalog content view that exposes bindable switches, templates and popup slots, and wires some
 * of them straight into its named XAML children. The top bar content and the view-toggle flag push
 * each new value into child views. The shipping-method and location flags bind a container's
 * visibility to a view-model flag, both when their default is created and whenever they are set
 * true; setting them false clears that container's content. When the binding context becomes a
 * PellaDexCatalogViewModel, the view picks where the menu button's visibility comes from and
 * listens for the view model's scroll-to-bottom request.
 */
using System.Linq.Expressions;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Catalogs;
using Alvevo.Arclight.Base.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs {
	public partial class PellaDexCatalogView : BaseSimpleContentView {
		/// <summary>
		/// Each new value goes straight to the top bar's content. Because of the `as` cast,
		/// anything that is not a View reaches the top bar as null.
		/// </summary>
		public static readonly BindableProperty TopPlaceholderContentProperty = BindableProperty.Create(
			nameof(TopPlaceholderContent),
			typeof(View),
			typeof(PellaDexCatalogView),
			propertyChanged: (
				bindable,
				oldValue,
				newValue
			) => ( bindable as PellaDexCatalogView )!.topBarView.TopBarContent = newValue as View
		);
		/// <summary>
		/// Has no change callback. It is read only in OnBindingContextChanged for B2B view models,
		/// so changing it later has no effect until the binding context changes again.
		/// </summary>
		public static readonly BindableProperty ShowMenuButtonProperty = BindableProperty.Create(
			nameof(ShowMenuButton),
			typeof(bool),
			typeof(PellaDexCatalogView)
		);
		/// <summary>
		/// Defaults to true. The default value creator also binds the container's visibility, so
		/// the binding exists even if the property is never set.
		/// </summary>
		public static readonly BindableProperty ShipmentMethodsAvailableProperty = BindableProperty.Create(
			nameof(ShipmentMethodsAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValueCreator: ShipmentMethodsAvailableDefaultValueCreator,
			propertyChanged: ShipmentMethodsAvailablePropertyChanged
		);
		public static readonly BindableProperty LocationsAvailableProperty = BindableProperty.Create(
			nameof(LocationsAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValueCreator: LocationAvailableDefaultValueCreator,
			propertyChanged: LocationsAvailablePropertyChanged
		);
		/// <summary>
		/// These flags have no change callbacks. Setting them only updates the stored value that
		/// bindings read.
		/// </summary>
		public static readonly BindableProperty ShoppingCartAvailableProperty = BindableProperty.Create(
			nameof(ShoppingCartAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValue: true
		);
		public static readonly BindableProperty StockCountButtonAvailableProperty = BindableProperty.Create(
			nameof(StockCountButtonAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValue: false
		);
		public bool StockCountButtonAvailable {
			get => ( bool ) GetValue( StockCountButtonAvailableProperty );
			set => SetValue( StockCountButtonAvailableProperty, value );
		}
		public static readonly BindableProperty FilterButtonAvailableProperty = BindableProperty.Create(
			nameof(FilterButtonAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValue: true
		);
		/// <summary>
		/// Xamarin.Forms does not call propertyChanged for the default value. The toggle button
		/// therefore keeps its XAML-defined visibility until this property is actually set.
		/// </summary>
		public static readonly BindableProperty ViewToggleAvailableProperty = BindableProperty.Create(
			nameof(ViewToggleAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValue: true,
			propertyChanged: (
				bindable,
				oldValue,
				newValue
			) => { ( bindable as PellaDexCatalogView )!.ButtonViewToggle.IsVisible = ( bool ) newValue; }
		);
		public static readonly BindableProperty SortingAvailableProperty = BindableProperty.Create(
			nameof(SortingAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValue: true
		);
		public static readonly BindableProperty UserSelectionAvailableProperty = BindableProperty.Create(
			nameof(UserSelectionAvailable),
			typeof(bool),
			typeof(PellaDexCatalogView),
			defaultValue: true
		);
		public static readonly BindableProperty ListItemTemplateProperty = BindableProperty.Create(
			nameof(ListItemTemplate),
			typeof(DataTemplate),
			typeof(PellaDexCatalogView)
		);
		public static readonly BindableProperty GalleryItemTemplateProperty = BindableProperty.Create(
			nameof(GalleryItemTemplate),
			typeof(DataTemplate),
			typeof(PellaDexCatalogView)
		);
		public View TopPlaceholderContent {
			get => ( View ) GetValue( TopPlaceholderContentProperty );
			set => SetValue( TopPlaceholderContentProperty, value );
		}
		public bool ShowMenuButton {
			get => ( bool ) GetValue( ShowMenuButtonProperty );
			set => SetValue( ShowMenuButtonProperty, value );
		}
		/// <summary>
		/// Runs when the default value is first created. It needs shippingMethodsContentView,
		/// created by InitializeComponent, to exist at that point. It binds the container's
		/// visibility to ShouldShowShippingProgressBar before returning true.
		/// </summary>
		private static object ShipmentMethodsAvailableDefaultValueCreator( BindableObject bindable ) {
			( bindable as PellaDexCatalogView )!.shippingMethodsContentView.SetBinding(
				IsVisibleProperty,
				nameof(PellaDexCatalogViewModel.ShouldShowShippingProgressBar)
			);

			return true;
		}
		private static void ShipmentMethodsAvailablePropertyChanged(
			BindableObject bindable,
			object oldValue,
			object newValue
		) {
			var view = bindable as PellaDexCatalogView;

			// True binds the container's visibility to the view model's shipping progress flag.
			if ( ( bool ) newValue ) {
				view!.shippingMethodsContentView.SetBinding(
					IsVisibleProperty,
					nameof(PellaDexCatalogViewModel.ShouldShowShippingProgressBar)
				);
			} else {
				// False clears the content but leaves any existing visibility binding in place.
				// Setting true again rebinds visibility but does not bring back the removed
				// content.
				view!.shippingMethodsContentView.Content = null;
			}
		}
		public bool ShipmentMethodsAvailable {
			get => ( bool ) GetValue( ShipmentMethodsAvailableProperty );
			set => SetValue( ShipmentMethodsAvailableProperty, value );
		}
		/// <summary>
		/// Same pattern as the shipping default. It binds locationsContentView's visibility to
		/// IsLocationVisible and reports true.
		/// </summary>
		private static object LocationAvailableDefaultValueCreator( BindableObject bindable ) {
			( bindable as PellaDexCatalogView )!.locationsContentView.SetBinding(
				IsVisibleProperty,
				nameof(PellaDexCatalogViewModel.IsLocationVisible)
			);

			return true;
		}
		private static void LocationsAvailablePropertyChanged(
			BindableObject bindable,
			object oldValue,
			object newValue
		) {
			var view = bindable as PellaDexCatalogView;

			// True binds the locations container's visibility to IsLocationVisible.
			if ( ( bool ) newValue ) {
				view!.locationsContentView.SetBinding(
					IsVisibleProperty,
					nameof(PellaDexCatalogViewModel.IsLocationVisible)
				);
			} else {
				// False removes the content, and a later true does not restore it.
				view!.locationsContentView.Content = null;
			}
		}
		public bool LocationsAvailable {
			get => ( bool ) GetValue( LocationsAvailableProperty );
			set => SetValue( LocationsAvailableProperty, value );
		}
		public bool ShoppingCartAvailable {
			get => ( bool ) GetValue( ShoppingCartAvailableProperty );
			set => SetValue( ShoppingCartAvailableProperty, value );
		}
		public bool FilterButtonAvailable {
			get => ( bool ) GetValue( FilterButtonAvailableProperty );
			set => SetValue( FilterButtonAvailableProperty, value );
		}
		public bool ViewToggleAvailable {
			get => ( bool ) GetValue( ViewToggleAvailableProperty );
			set => SetValue( ViewToggleAvailableProperty, value );
		}
		public bool SortingAvailable {
			get => ( bool ) GetValue( SortingAvailableProperty );
			set => SetValue( SortingAvailableProperty, value );
		}
		public bool UserSelectionAvailable {
			get => ( bool ) GetValue( UserSelectionAvailableProperty );
			set => SetValue( UserSelectionAvailableProperty, value );
		}
		public DataTemplate ListItemTemplate {
			get => ( DataTemplate ) GetValue( ListItemTemplateProperty );
			set => SetValue( ListItemTemplateProperty, value );
		}
		public DataTemplate GalleryItemTemplate {
			get => ( DataTemplate ) GetValue( GalleryItemTemplateProperty );
			set => SetValue( GalleryItemTemplateProperty, value );
		}
		public static readonly BindableProperty PopupContentProperty = BindableProperty.Create(
			nameof(PopupContent),
			typeof(View),
			typeof(PellaDexCatalogView)
		);
		public View PopupContent {
			get => ( View ) GetValue( PopupContentProperty );
			set => SetValue( PopupContentProperty, value );
		}
		public static readonly BindableProperty PopupWindowContentProperty = BindableProperty.Create(
			nameof(PopupWindowContent),
			typeof(View),
			typeof(PellaDexCatalogView)
		);
		public View PopupWindowContent {
			get => ( View ) GetValue( PopupWindowContentProperty );
			set => SetValue( PopupWindowContentProperty, value );
		}
		/// <summary>
		/// InitializeComponent creates the named children, such as topBarView, that the property
		/// callbacks write to.
		/// </summary>
		public PellaDexCatalogView() => InitializeComponent();
		protected override void OnBindingContextChanged() {
			base.OnBindingContextChanged();

			// Only a PellaDexCatalogViewModel configures the top bar and scroll handling; any other
			// or null context leaves the view untouched.
			if ( BindingContext is not PellaDexCatalogViewModel viewModel ) {
				return;
			}

			// B2B view models take the menu button visibility from this view's ShowMenuButton.
			// Others take it from the view model's IsOverflowButtonVisible.
			if ( viewModel.IsB2B ) {
				topBarView.IsMenuButtonVisible = ShowMenuButton;
			}
			else {
				topBarView.IsMenuButtonVisible = viewModel.IsOverflowButtonVisible;
			}

			// Subscribes to changes of ToScrollToBottom on this view model. A later binding
			// context change subscribes again for the new view model.
			this.OnChanged(
				viewModel,
				() => viewModel.ToScrollToBottom,
				() => {
					// Notifications with the flag false are ignored, including the one raised by
					// the reset below.
					if ( !viewModel.ToScrollToBottom ) {
						return;
					}
					
					// Starts an animated scroll of MasterBottomScroll to the end of
					// CatalogBottomPopup. The call is not awaited, so the reset below runs while
					// the scroll is still animating.
					MasterBottomScroll.ScrollToAsync( CatalogBottomPopup,
						ScrollToPosition.End,
						true
					);
					
					// Clearing the flag means the next request that sets it true is seen as a
					// change and scrolls again.
					viewModel.ToScrollToBottom = false;
				},
				true
			);
		}
	}
}
