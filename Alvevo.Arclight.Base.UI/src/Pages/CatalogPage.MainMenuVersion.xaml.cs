/*
 * Keeps the catalog page's tab titles in step with the view model's product, category and cart
 * counts. It also switches the scanner title on add-to-cart results, builds a row template for
 * volume pricing, and searches by barcode from a button or a typed prompt. ViewModelSet subscribes
 * to view model events once the view model is attached, and PopulateMainMenu refreshes every title
 * when a tab transition completes. Both barcode paths go through ViewModel.SearchQuickPOByBarcode.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.ViewControllers;
using Humanizer;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfListView.XForms;
using Syncfusion.XForms.Data;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Syncfusion.SfTabView.XForms;
using Alvevo.Arclight.Base.Core.ViewModels.Core;
using System.Reflection.Emit;
using Alvevo.Arclight.Base.Core.ViewModels.QuickPOs;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
	public partial class CatalogPage : BaseContentPage<CatalogViewModel>
	{
		#region Properties

		#endregion


		public CatalogPage()
		{
			this.InitializeComponent();

		}

		Alvevo.Arclight.Base.UI.Pages.ModifiersPopup modifiersPopup = null;
		MultipleUnitsPopup multipleUnitsPopup = null;
		UserProductData storeProductData = null;
		UserStorageAisle storeAisleData = null;
		QuickPOItemModifierDetailViewModel lastUpdatedItemModifierViewModelInfo = null;
		/// <summary>
		/// Subscribes after base.ViewModelSet, then reads ViewModel directly in each handler.
		/// </summary>
		public override void ViewModelSet()
		{
			base.ViewModelSet();

			ViewModel.UpdateDisplayCount += (s, args) =>
			{
				// Only one product-search title is updated, chosen by which tab is active; with 12
				// filtered products, that tab shows 12 and the other keeps its earlier count until
				// PopulateMainMenu runs.
				if (btnSearchProduct.IsActiveTabIndex)
				{
					btnSearchProduct.Title = Text.Format(Strings.catalog_search_products,
					ViewModel.FilteredProductInfoList.Count);
				}
				else
				{
					btnCatalogProducts.Title = Text.Format(Strings.catalog_search_products, ViewModel.FilteredProductInfoList.Count);
				}
				btnCatalogCategories.Title = Text.Format(Strings.catalog_browse_categories, ViewModel.QuickPOCategoryList.Count);
				btnCatalogPlaceHolder.Title = Text.Format(Strings.catalog_browse_carts, ViewModel.CartProductInfoList.Count);
				

			};

			// The status is matched against the exact strings "FAIL" and "SUCCESS"; any other
			// value leaves the scanner title unchanged.
			ViewModel.ScannerQuickPOViewModel.AddToCartStatusUpdate += (s, args) =>
			{
				if (args == "FAIL") ShowAddToCartScannerTitle();
				if (args == "SUCCESS") ShowScanProductScannerTitle();
			};

			try
			{
				// Any exception while formatting or reading the maximum count is swallowed,
				// leaving the label's existing text.
				labelMaxuiEmptyProductsPrompt.Text = Text.Format(Strings.catalog_change_filter_empty_products, SyncSession.MaxProductInfoListCount);
			}
			catch (Exception)
			{

			}
		}


		/// <summary>
		/// Has no await, so it completes synchronously. Unlike UpdateDisplayCount, it sets both
		/// product-search titles.
		/// </summary>
		protected async Task PopulateMainMenu()
		{
			btnCatalogProducts.Title = Text.Format(Strings.catalog_search_products, ViewModel.FilteredProductInfoList.Count);
			btnCatalogCategories.Title = Text.Format(Strings.catalog_browse_categories, ViewModel.QuickPOCategoryList.Count);
			btnCatalogPlaceHolder.Title = Text.Format(Strings.catalog_browse_carts, ViewModel.CartProductInfoList.Count);
			
			btnSearchProduct.Title = Text.Format(Strings.catalog_search_products, ViewModel.FilteredProductInfoList.Count);

		}

		#region List View Operations

		void FindProductsPage_LoaderType(System.Object sender, System.EventArgs e)
		{
		}

		async void OnCatalogTransitionCompleted(object sender, System.EventArgs e)
		{
			await PopulateMainMenu();
		}

		/// <summary>
		/// Template for a volume pricing row, showing the tax inclusive or exclusive unit price.
		/// </summary>
		DataTemplate CreateVolumePricingItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var conditionLabel = new Label();
				conditionLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.ConditionValueUnitString));

				var currencyLabel = new Label();
				currencyLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.CurrencySymbol));

				var exclusivePriceLabel = new Label();
				exclusivePriceLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.TaxExclusiveUnitPrice));
				// The data trigger hides the exclusive price when ShouldDisplayPriceInclusiveOfTax
				// is true, while the inclusive label binds its visibility to the same flag, so one
				// price label shows per row.
				var exclusivePriceTrigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding(nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax)),
					Value = true
				};
				exclusivePriceTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
				exclusivePriceLabel.Triggers.Add(exclusivePriceTrigger);

				var inclusivePriceLabel = new Label();
				inclusivePriceLabel.SetBinding(Label.TextProperty, nameof(VolumePricingItemViewModel.TaxInclusiveUnitPrice));
				inclusivePriceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(VolumePricingItemViewModel.ShouldDisplayPriceInclusiveOfTax));

				return new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Children = { conditionLabel, currencyLabel, exclusivePriceLabel, inclusivePriceLabel }
				};
			});
		}
		#endregion List View Operations

		#region Menu Actions

		/// <summary>
		/// Searches with the current scan entry value and shows the add-to-cart title right away; a
		/// later status event may replace that title.
		/// </summary>
		void AddProductClick(System.Object sender, System.EventArgs e)
		{
			ViewModel.SearchQuickPOByBarcode(ViewModel.ProductInfoScanValue);
			ShowAddToCartScannerTitle();
		}



		async Task DispalyManualInputBarcodeAlert()
		{
			string keyString = "";
			string barcodeString = "";

			// Fetches the key on the main thread; the key text is appended to the prompt message.
			await Device.InvokeOnMainThreadAsync(async () =>
			{
				keyString = await LocalizeViewModel.SettingManager.GetKeyForScanCode();
			});


			barcodeString = await DisplayPromptAsync(Strings.catalog_search_barcode, Strings.catalog_multifunction_searchitems+" " + keyString, Strings.menu_commands_component_action4,Strings.catalog_cancel,null);

			try
			{
				// DisplayPromptAsync returns null when the prompt is cancelled, so no search runs;
				// an empty string is still searched.
				if (barcodeString == null)
					return;

				ViewModel.SearchQuickPOByBarcode(barcodeString);
				// Asks the view model to refocus the scanning entry after the search. Any
				// exception from the search is swallowed.
				ViewModel.ShouldFocusScanningEntryView = true;
			}
			catch (Exception ex)
			{

			}

		}





		#endregion  Menu Actions

		#region EventHandlers
		#endregion EventHandlers
	}
}
