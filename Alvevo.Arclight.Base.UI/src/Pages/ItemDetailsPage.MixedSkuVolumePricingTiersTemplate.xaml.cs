/*
 * Shows an item's details by binding the page's named XAML elements, in code, to property paths on
 * the page's binding context. Most label texts come from multi-bindings that pass a caption text
 * and one or more values to a converter, and the visibility of several grids is decided the same
 * way. The constructor does all of this wiring after InitializeComponent. It also adds an iOS-only
 * font-fitting handler and selection handlers that restyle a frame from the app's appearance
 * setting. The mixed SKU tier list gets its item template from
 * CreateMixedSkuVolumePricingTiersItemTemplate, whose bindings and tap commands resolve against
 * each tier item rather than the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Alvevo.Arclight.Base.Core.CommonHelpers;
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Syncfusion.SfRotator.XForms;
using Xamarin.Forms;
using Xamarin.CommunityToolkit;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.CommunityToolkit.UI.Views;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.CommonHelpers;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
		#region Variables

		#endregion
        #region Properties

        #endregion
        
        #region Constructor

        /// <summary>
        /// Wires every binding and event handler in one pass, so a new element only gets its
        /// binding if it is added here. Order matters only where noted below.
        /// </summary>
        public ItemDetailsPage()
        {
            // Must run first, because it creates the named elements from the XAML. Every
            // SetBinding below calls into those fields, and calling on a field that is still null
            // throws.
            InitializeComponent();
			
            #region Vertical Scroll View Face Item Grid

            #region Item CP, Stock and UOM Grid

            // The converter receives its values in the order listed, so reordering the inner
            // bindings changes what each converter argument means.
            itemStockInformationGrid.SetBinding(IsVisibleProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("AllowToViewInventory"),
					new Binding("SelectedUnitOfMeasurementDetails") 
                },
				Converter = new ItemDetailsPageItemStockInformationGridIsVisibleConverter()
			});

			#endregion
			
			#region SM Price, MOQ and CP Grid

			// Three values, a title, a quantity and a quantity adjustment, go to one converter
			// that returns the whole label text.
			selectedSMPriceTierQuantityLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("FirstSMPriceQuantityTierTitle"),
                    new Binding("FirstSMPriceTierQuantity"),
                    new Binding("FirstSMPriceTierQuantityAdjustment") 
                },
				Converter = new ItemDetailsPageSelectedSMPriceTierQuantityLabelTextConverter()
			});

			// The inner binding runs its own converter on SelectedSMPriceItemText first, so the
			// outer converter sees the already converted text followed by SelectedRMB.
			selectedSMPriceLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("SelectedSMPriceItemText", mode: BindingMode.OneWay, converter: new ItemDetailsPageSelectedSMPriceTierQuantityTextOverridingConverter()),
                    new Binding("SelectedRMB")
                },
                Converter = new ItemDetailsPageSelectedSMPriceLabelTextConverter()
			});

			// Reuses the same inner override converter as the price label, so the price and its
			// unit text both start from the same converted input.
			selectedSMPriceUomLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("SelectedSMPriceItemText", mode: BindingMode.OneWay, converter: new ItemDetailsPageSelectedSMPriceTierQuantityTextOverridingConverter()),
                    new Binding("SelectedUnitOfMeasurement")
                },
                Converter = new ItemDetailsPageSelectedSMPriceUOMLabelTextConverter()
			});

			// Four inputs are combined here. The first is converted by the inner override
			// converter before the outer converter builds the label text.
			smInRMBLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
					new Binding("SelectedSMPriceItemText", mode: BindingMode.OneWay, converter: new ItemDetailsPageSelectedSMPriceTierQuantityTextOverridingConverter()),
                    new Binding("SelectedRMB"),
                    new Binding("SelectedUnitOfMeasurement"),
                    new Binding("SelectedSMRMB")
                },
                Converter = new ItemDetailsPageSMInRMBLabelTextConverter()
			});

			// MOQText is bound OneWay, which makes explicit that the caption only flows from the
			// source to the label. The same three inputs and converter are used again for the
			// single-grid MOQ label further down.
			moqLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("MOQText", mode : BindingMode.OneWay),
                    new Binding("SelectedUnitOfMeasurement"),
                    new Binding("MOQ")
                },
                Converter = new ItemDetailsPageMOQLabelTextConverter()
			});

			// A plain binding with no converter, so the label shows the unit of measurement
			// exactly as the source provides it.
			moqUnitOfMeasurementMOQLabel.SetBinding(Label.TextProperty, new Binding("SelectedUnitOfMeasurement"));

			// The same inputs and converter are reused for selectedWarehouseCpLabel, so a change
			// to this converter affects both grids.
			containerPackingLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("ContainerPackingText", mode : BindingMode.OneWay),
                    new Binding("CP"),
                    new Binding("SelectedUnitOfMeasurement")
                },
                Converter = new ItemDetailsPageContainerPackingLabelTextConverter()
			});

			#endregion

			#region Off Tag, Number In Bundle and Number of Tags Per Hanging Grid

			// The caption text and the selected off-tag value are passed in that order to the
			// converter.
			offTagLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("OffTagText", mode : BindingMode.OneWay),
                    new Binding("SelectedOffTag")
                },
                Converter = new ItemDetailsPageOffTagLabelTextConverter()
			});

			numberInBundleLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("NumberInBundleText", mode : BindingMode.OneWay),
                    new Binding("NumberInBundle")
                },
                Converter = new ItemDetailsPageNumInBundleLabelTextConverter()
			});

			numberOfTagsPerHangingLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("NumberOfTagsPerHangingText", mode : BindingMode.OneWay),
                    new Binding("NumberOfTagsPerHanging")
                },
                Converter = new ItemDetailsPageNumTagsPerHangingLabelTextConverter()
			});

			#endregion

			#region SOH MOQ CP UOM Off Tag Grid

			// Visibility of the single stock grid depends on four values: the stock-search flag,
			// inventory permission, unit of measurement details and the active warehouse. All four
			// are combined in the converter.
			itemStockInformationSingleGrid.SetBinding(IsVisibleProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
					new Binding("IsViewingFromStockSearch", mode : BindingMode.OneWay),
                    new Binding("AllowToViewInventory"),
					new Binding("SelectedUnitOfMeasurementDetails"),
                    new Binding("ActiveWarehouse")
                },
				Converter = new ItemDetailsPageItemStockInformationSingleGridIsVisibleConverter()
			});

			// RetrieveCountrySOH is bound OneWay and goes to the converter ahead of
			// SelectedWarehouseSOH.
			selectedWarehouseSohLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("RetrieveCountrySOH", mode : BindingMode.OneWay),
                    new Binding("SelectedWarehouseSOH")
                },
                Converter = new ItemDetailsPageSelectedWarehouseSohLabelTextConverter()
			});

			// Mirrors moqLabel with identical bindings and converter, so both labels show the same
			// text for the same inputs.
			selectedWarehouseMoqLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
					new Binding("MOQText", mode : BindingMode.OneWay),
                    new Binding("SelectedUnitOfMeasurement"),
                    new Binding("MOQ")
                },
                Converter = new ItemDetailsPageMOQLabelTextConverter()
			});

			// Mirrors containerPackingLabel with identical bindings and converter.
			selectedWarehouseCpLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
					new Binding("ContainerPackingText", mode : BindingMode.OneWay),
                    new Binding("CP"),
                    new Binding("SelectedUnitOfMeasurement")
                },
                Converter = new ItemDetailsPageContainerPackingLabelTextConverter()
			});

			// A plain unit of measurement binding, matching moqUnitOfMeasurementMOQLabel.
			selectedWarehouseUnitOfMeasurementLabel.SetBinding(Label.TextProperty, new Binding("SelectedUnitOfMeasurement"));

			// Mirrors offTagLabel with identical bindings and converter.
			selectedWarehouseOffTagLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("OffTagText", mode : BindingMode.OneWay),
                    new Binding("SelectedOffTag")
                },
                Converter = new ItemDetailsPageOffTagLabelTextConverter()
			});

			#endregion

			#region Item Promotional Price and Promotional Duration Grid

			// The outer promotional grid and the inner grid below read the same two flags but use
			// different converters. This lets the inner grid hold the non-tier layout while the
			// tier list handles the other case.
			itemPromotionalPriceAndPromotionalDurationGrid.SetBinding(IsVisibleProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("ItemHasPromotionalPrice"),
                    new Binding("ItemHasPromotionalPriceTiers")
                },
				Converter = new ItemDetailsPageItemPromotionalPriceAndPromotionalDurationGridIsVisibleConverter()
			});

			#region Promotional Price and Promotional Duration If Promotional Price Tiers not available

			// Decides whether the single promotional price layout is shown, using the same two
			// flags as the outer grid.
			promotionalPriceAndPromotionalDurationGrid.SetBinding(IsVisibleProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("ItemHasPromotionalPrice"),
                    new Binding("ItemHasPromotionalPriceTiers")
                },
				Converter = new ItemDetailsPagePromotionalPriceAndPromotionalDurationGridIsVisibleConverter()
			});

			// These four plain bindings fill the promotional row. The same four labels are
			// measured together by the iOS font-fitting handler below.
			itemPromotionalPriceLabel.SetBinding(Label.TextProperty, new Binding("ItemPromotionalPriceText"));

			promotionalPriceRMBLabel.SetBinding(Label.TextProperty, new Binding("SelectedRMB"));

			// The string format puts a slash in front of the unit, so a unit text of "PCS" is
			// shown as "/PCS".
			promotionalPriceUomLabel.SetBinding(Label.TextProperty, new Binding("SelectedUnitOfMeasurement", stringFormat: "/{0}"));

			// The promotional period is shown as the source provides it.
			itemPromotionalPriceDurationLabel.SetBinding(Label.TextProperty, new Binding("PromotionalPeriod"));

			// The handler is attached only when PlatformHelpers.IsIOS is true at construction
			// time.
			if (PlatformHelpers.IsIOS)
			{
				// Runs on every size change of the promotional price label, but only acts when the
				// checks below pass.
				itemPromotionalPriceLabel.SizeChanged += (sender, args) =>
				{
					// Acts only when the sender is a Label whose Width is -1, the value
					// Xamarin.Forms reports before a view has been laid out.
					if (sender is Label label && label.Width == -1)
					{
						// A second platform check, this time made against Device.RuntimePlatform
						// at the time the event fires.
						var isPromotionalPriceTextFontSizeChanged = Device.RuntimePlatform.Equals(Device.iOS);

						if (isPromotionalPriceTextFontSizeChanged)
						{
							// All four labels of the promotional row are passed together, so the
							// computed size accounts for the whole row and not only the price
							// text.
							var rmbPromotionalPriceLabelsArray = new List<Label>() { itemPromotionalPriceLabel, promotionalPriceRMBLabel, promotionalPriceUomLabel, itemPromotionalPriceDurationLabel };

							// The fitted size comes from UIHelpers, using the labels, the
							// promotional grid's current width and the other arguments given here.
							// It is assigned only to the sender label; the other three labels keep
							// their own font sizes.
							label.FontSize = UIHelpers.GetFontSizesToFitXamLabelWidthWithMeasuredSizes(rmbPromotionalPriceLabelsArray, false, null, promotionalPriceAndPromotionalDurationGrid.Width, 19);
						}
					}
				};
			}

			#endregion

			#region Promotional Price and Promotional Duration if Promotional Price Tiers available

			// Shows the VolumePricingTiers collection as the promotional tier list.
			promotionalPriceTiersDetailsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "VolumePricingTiers");

			// The handler is attached only if the list's SelectionMode is Single when the
			// constructor runs. Changing the mode later does not add or remove it.
			if (promotionalPriceTiersDetailsCollectionView != null && promotionalPriceTiersDetailsCollectionView.SelectionMode == SelectionMode.Single)
			{
				// When selection changes, restyles a frame inside the list according to
				// App.ViewModel.IsColorfulAppearanceEnabled.
				promotionalPriceTiersDetailsCollectionView.SelectionChanged += (PromotionalPriceTiersDetailsCollectionViewSelectionChangedSender, PromotionalPriceTiersDetailsCollectionViewSelectionChangedArgs) =>
				{
					// The 'is var' pattern always matches, even when FirstOrDefault returns null,
					// so the explicit null test is what stops a list with no Frame from throwing.
					// Only the first Frame among the descendants is restyled; it is not looked up
					// from the selected item.
					if (PromotionalPriceTiersDetailsCollectionViewSelectionChangedSender is CollectionView itemCollectionView &&
						itemCollectionView.GetVisualTreeDescendants().OfType<Frame>().FirstOrDefault() is var itemCollectionViewFirstFrame &&
						itemCollectionViewFirstFrame != null)
					{
						// Background and shadow come from the colorful or non-colorful constant
						// pair chosen by the current appearance flag.
						itemCollectionViewFirstFrame.BackgroundColor = App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_BackgroundColor : BaseUIConstants.CommonFrameNonColorfulStyle_BackgroundColor;
						itemCollectionViewFirstFrame.HasShadow = App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_HasShadow : BaseUIConstants.CommonFrameNonColorfulStyle_HasShadow;
						// The border color is derived from the same background constant through
						// ColorHelpers, so it follows whichever appearance is active.
						itemCollectionViewFirstFrame.BorderColor = ColorHelpers.GetMediumContrastLightColor(App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_BackgroundColor : BaseUIConstants.CommonFrameNonColorfulStyle_BackgroundColor);
					}
				};
			}

			#endregion

			#endregion

			#region Number In Shipper and Shipper Dimensions Grid

			// Combines the caption text and the NumberInShipper value in the converter.
			numberInShipperLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("NumberInShipperText", mode : BindingMode.OneWay),
                    new Binding("NumberInShipper")
                },
                Converter = new ItemDetailsPageNumInShipperLabelTextConverter()
			});

			// Only ShipperDimensions1 is passed along with the caption, so the converter builds
			// the text from that single value.
			shipperDimensionsLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
					new Binding("ShipperDimensionsText", mode : BindingMode.OneWay),
                    new Binding("ShipperDimensions1")
                },
                Converter = new ItemDetailsPageShipperDimensionsLabelTextConverter()
			});

			#endregion
			
			#region Carton Weight and Carton CBM Grid

			// Combines the caption text and the carton weight value in the converter.
			cartonWeightLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("CartonWeightText", mode : BindingMode.OneWay),
                    new Binding("CartonWeight")
                },
                Converter = new ItemDetailsPageCartonWeightLabelTextConverter()
			});

			// Combines the caption text and the Carton_CBM value in the converter.
			cartonCbmLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
					new Binding("CartonCBMText", mode : BindingMode.OneWay),
                    new Binding("Carton_CBM")
                },
                Converter = new ItemDetailsPageCartonCbmLabelTextConverter()
			});

			#endregion

			#region Mixed SKU Volume Pricing Tiers Details

			// Both the tier collection and its "Any" path are handed to the converter, which
			// decides from them whether the mixed SKU tier grid is shown.
			mixedSkuVolumePricingTiersDetailsGrid.SetBinding(IsVisibleProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("AppliedVolumePricingTiers"),
                    new Binding("AppliedVolumePricingTiers.Any")
                },
				Converter = new ItemDetailsPageMixedSkuVolumePricingTiersDetailsGridIsVisibleConverter()
			});
			
			// Shows SelectedMixSKUCheckPrice as the source provides it.
			mixedSkuCheckPricingLabel.SetBinding(Label.TextProperty, new Binding("SelectedMixSKUCheckPrice"));

			// Each element of AppliedVolumePricingTiers becomes the binding context of one item
			// built by the template below. Any property path inside that template is therefore
			// resolved on the tier item.
			mixedSkuVolumePricingTiersDetailsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "AppliedVolumePricingTiers");

			// Assigning the template here replaces any item template the list had from XAML.
			mixedSkuVolumePricingTiersDetailsCollectionView.ItemTemplate = CreateMixedSkuVolumePricingTiersItemTemplate();

			// Same one-time SelectionMode check and frame restyling as the promotional tier list.
			// Here the first Frame found may be the root of a tier item, because every item built
			// by this template is a Frame.
			if (mixedSkuVolumePricingTiersDetailsCollectionView != null && mixedSkuVolumePricingTiersDetailsCollectionView.SelectionMode == SelectionMode.Single)
			{
				mixedSkuVolumePricingTiersDetailsCollectionView.SelectionChanged += (MixedSkuVolumePricingTiersDetailsCollectionViewSelectionChangedSender, MixedSkuVolumePricingTiersDetailsCollectionViewSelectionChangedArgs) =>
				{
					// The explicit null test is needed because 'is var' matches null too.
					if (MixedSkuVolumePricingTiersDetailsCollectionViewSelectionChangedSender is CollectionView itemCollectionView &&
						itemCollectionView.GetVisualTreeDescendants().OfType<Frame>().FirstOrDefault() is var itemCollectionViewFirstFrame &&
						itemCollectionViewFirstFrame != null)
					{
						itemCollectionViewFirstFrame.BackgroundColor = App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_BackgroundColor : BaseUIConstants.CommonFrameNonColorfulStyle_BackgroundColor;
						itemCollectionViewFirstFrame.HasShadow = App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_HasShadow : BaseUIConstants.CommonFrameNonColorfulStyle_HasShadow;
						itemCollectionViewFirstFrame.BorderColor = ColorHelpers.GetMediumContrastLightColor(App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_BackgroundColor : BaseUIConstants.CommonFrameNonColorfulStyle_BackgroundColor);
					}
				};
			}

			#endregion

			#region Visitor stat grid

			// The visitor stat grid's visibility follows a single Boolean path with no converter.
			visitorStatGrid.SetBinding(IsVisibleProperty, new Binding("RetrieveIsVisitorBrowsingForVisitorStat"));

			// The count is formatted with a localized format string, so the text layout comes from
			// the L10N resource named here and not from code.
			searchCountLabel.SetBinding(Label.TextProperty, new Binding("VisitorStat.VSId", stringFormat: L10N.Localize("ItemDetailsPageSearchCountFormat")));

			#region Key Component Count

			// The binding is skipped when the field is null, leaving the label's text as set in
			// XAML.
			if (keyComponentCountLabel != null)

			{
				// Both paths go through VisitorStat, so the label updates when that object or its
				// members raise change notifications.
				keyComponentCountLabel.SetBinding(Label.TextProperty, new MultiBinding()
				{
					Bindings = new Collection<BindingBase>()
					{
						new Binding("VisitorStat.KeyComponentText", mode : BindingMode.OneWay),
						new Binding("VisitorStat.KeyComponent")
					},
					Converter = new ItemDetailsPageKeyComponentCountLabelTextConverter()
				});
			}

			#endregion
			#region Enquiry Score

			// Skipped when the field is null, like the key component label.
			if (enquiryScoreLabel != null)

			{
				// Combines the caption text and the enquiry score from VisitorStat in the
				// converter.
				enquiryScoreLabel.SetBinding(Label.TextProperty, new MultiBinding()
				{
					Bindings = new Collection<BindingBase>()
					{
						new Binding("VisitorStat.EnquiryScoreText", mode : BindingMode.OneWay),
						new Binding("VisitorStat.EnquiryScore")
					},
					Converter = new ItemDetailsPageEnquiryScoreLabelTextConverter()
				});
			}

			#endregion

			// Unlike its neighbors, this label is bound without a null check, so cartCountLabel
			// has to exist in the XAML.
			cartCountLabel.SetBinding(Label.TextProperty, new MultiBinding()
			{
				Bindings = new Collection<BindingBase>()
				{
					new Binding("VisitorStat.AddCartText", mode : BindingMode.OneWay),
					new Binding("VisitorStat.AddCart")
				},
				Converter = new ItemDetailsPageAddToCartCountLabelTextConverter()
			});

			// Skipped when the field is null.
			if (browseCountLabel != null)
			{
				browseCountLabel.SetBinding(Label.TextProperty, new MultiBinding()
				{
					Bindings = new Collection<BindingBase>()
					{
						new Binding("VisitorStat.BrowseText", mode : BindingMode.OneWay),
						new Binding("VisitorStat.Browse")
					},
					Converter = new ItemDetailsPageBrowseCountLabelTextConverter()
				});
			}

			// Skipped when the field is null.
			if (redSpotLabel != null)
			{
				redSpotLabel.SetBinding(Label.TextProperty, new MultiBinding()
				{
					Bindings = new Collection<BindingBase>()
					{
						new Binding("VisitorStat.RedSpotText", mode : BindingMode.OneWay),
						new Binding("VisitorStat.RedSpot")
					},
					Converter = new ItemDetailsPageRedSpotLabelTextConverter()
				});
			}

			#region Item Remark Rate

			// Skipped when the field is null.
			if (itemRemarkRateLabel != null)

			{
				itemRemarkRateLabel.SetBinding(Label.TextProperty, new MultiBinding()
				{
					Bindings = new Collection<BindingBase>()
					{
						new Binding("VisitorStat.ItemRemarkRateText", mode : BindingMode.OneWay),
						new Binding("VisitorStat.ItemRemarkRate")
					},
					Converter = new ItemDetailsPageItemRemarkRateLabelTextConverter()
				});
			}
			#endregion

			#endregion

			#endregion
			
			#region Vertical Scroll View Back Item Grid

			// The third input, IsViewingFromRepeatPurchaseUpdates, gives the converter a context
			// flag alongside the caption and the model number.
			modelNumberLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("ModelNumberText", mode : BindingMode.OneWay),
                    new Binding("ModelNumber0"),
                    new Binding("IsViewingFromRepeatPurchaseUpdates")
                },
                Converter = new ItemDetailsPageModelNumberLabelTextConverter()
			});

			// Combines the caption text and Ref_Code in the converter.
			refCodeLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("RefCodeText", mode : BindingMode.OneWay),
					new Binding("Ref_Code")
                },
                Converter = new ItemDetailsPageRefCodeLabelTextConverter()
			});

			// Combines the caption text and PartNumberValue in the converter.
			partNumberLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("PartNumberText", mode : BindingMode.OneWay),
					new Binding("PartNumberValue")
                },
                Converter = new ItemDetailsPagePartNumberLabelTextConverter()
			});

			#region In What Promotion Grid
			// Visibility depends on the tier flag and the special offer period text together.
			inWhatPromotionGrid.SetBinding(IsVisibleProperty, new MultiBinding()
			{
				Bindings = new Collection<BindingBase>()
			{
				new Binding("ItemHasPromotionalPriceTiers"),
				new Binding("SpecialOffersPeriodStandardText")
			},
				Converter = new ItemDetailsPageInWhatPromotionGridIsVisibleConverter()
			});


			#endregion

			// Combines the caption text and the item description in the converter.
			descriptionLabel.SetBinding(Label.TextProperty, new MultiBinding()
            {
                Bindings = new Collection<BindingBase>()
                { 
                    new Binding("DescriptionText", mode : BindingMode.OneWay),
					new Binding("ItemDescription")
                },
                Converter = new ItemDetailsPageDescriptionLabelTextConverter()
			});

			#endregion

			// Called only after the face and back grid bindings above have been set, and before
			// the spec summary list is bound.
			UpdateItemImagesRotator();
			
			#region Vertical Scroll View Spec Summary

			// Shows ItemSpecSummary as the spec list.
			productSpecificationCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "ItemSpecSummary");

			// Same SelectionMode check as the other lists. The handler exists only if the mode is
			// Single at construction time.
			if (productSpecificationCollectionView != null && productSpecificationCollectionView.SelectionMode == SelectionMode.Single)
			{
				productSpecificationCollectionView.SelectionChanged += (ProductSpecificationCollectionViewSelectionChangedSender, ProductSpecificationCollectionViewSelectionChangedArgs) =>
				{
					// The explicit null test guards lists that contain no Frame, since 'is var'
					// also matches null.
					if (ProductSpecificationCollectionViewSelectionChangedSender is CollectionView itemCollectionView &&
						itemCollectionView.GetVisualTreeDescendants().OfType<Frame>().FirstOrDefault() is var itemCollectionViewFirstFrame &&
						itemCollectionViewFirstFrame != null)
					{
						itemCollectionViewFirstFrame.BackgroundColor = App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_BackgroundColor : BaseUIConstants.CommonFrameNonColorfulStyle_BackgroundColor;
						itemCollectionViewFirstFrame.HasShadow = App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_HasShadow : BaseUIConstants.CommonFrameNonColorfulStyle_HasShadow;
						itemCollectionViewFirstFrame.BorderColor = ColorHelpers.GetMediumContrastLightColor(App.ViewModel.IsColorfulAppearanceEnabled ? BaseUIConstants.CommonFrameColorfulStyle_BackgroundColor : BaseUIConstants.CommonFrameNonColorfulStyle_BackgroundColor);
					}
				};
			}

			#endregion

			// The last step of construction, passing BaseUIConstants.CommonButton_Disappeared to
			// the toolbar update.
			UpdateToolbarItemVisibility(BaseUIConstants.CommonButton_Disappeared);
		}

		#endregion
		
		#region Events
		
		#endregion
		
		#region Methods

		/// <summary>
		/// Returns a template whose factory runs once for each tier item the list creates, so every
		/// item gets its own labels, layouts and gesture recognizers. All paths bound inside it,
		/// including the two command names, must exist on the tier item type; a missing path simply
		/// leaves that value unset.
		/// </summary>
		private DataTemplate CreateMixedSkuVolumePricingTiersItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var volumePricingLabel = new Label();
				// The heading text of each tier comes from the item's
				// FirstVisibleVolumePricingText.
				volumePricingLabel.SetBinding(Label.TextProperty, "FirstVisibleVolumePricingText");

				var mixedSkuProductImagesLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
				// The inner template makes one 40 by 40 AspectFit image for each element of
				// DisplayMixedSkuProductImages. The path "." binds each image's Source to that
				// element itself.
				BindableLayout.SetItemTemplate(mixedSkuProductImagesLayout, new DataTemplate(() =>
				{
					var productImage = new Image { Aspect = Aspect.AspectFit, HeightRequest = 40, WidthRequest = 40 };
					productImage.SetBinding(Image.SourceProperty, ".");
					return productImage;
				}));
				mixedSkuProductImagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "DisplayMixedSkuProductImages");
				// While the item's Parent.IsEditMode is true, the image row is input-transparent,
				// so its own tap recognizer below does not receive taps.
				mixedSkuProductImagesLayout.SetBinding(InputTransparentProperty, "Parent.IsEditMode");

				var goToMixSkuTapGestureRecognizer = new TapGestureRecognizer();
				// Tapping the image row runs the item's GoToMixSkuCommand, with the tier item
				// itself as the parameter.
				goToMixSkuTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "GoToMixSkuCommand");
				goToMixSkuTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				mixedSkuProductImagesLayout.GestureRecognizers.Add(goToMixSkuTapGestureRecognizer);

				// The Frame is the root view of each item, stacking the heading label above the
				// image row.
				var volumePricingTierFrame = new Frame
				{
					Content = new StackLayout
					{
						Children = { volumePricingLabel, mixedSkuProductImagesLayout }
					}
				};

				var showDetailsTapGestureRecognizer = new TapGestureRecognizer();
				// Tapping the frame runs the item's ShowMixedSkuVolumePricingDetailsCommand, again
				// with the tier item as the parameter.
				showDetailsTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ShowMixedSkuVolumePricingDetailsCommand");
				showDetailsTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				volumePricingTierFrame.GestureRecognizers.Add(showDetailsTapGestureRecognizer);

				// The returned Frame is the element the list's selection handler may find and
				// restyle as the first Frame descendant.
				return volumePricingTierFrame;
			});
		}

		#endregion
	}
}
