using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings
{
    /// <summary>
    /// Catalog Settings
    /// </summary>
    public class WpCloudSettingsCatalog
    {
        /// <summary>
        /// Catalog Sort Mode
        /// */ [doc->azioned]
        /// [json=catalog_sort_mode]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("catalog_sort_mode")]
        public string CatalogSortMode { get; set; }


        /// <summary>
        /// Catalog Display Mode
        /// */ [doc->alvevo]
        /// [json=catalog_display_mode])
        /// </summary>
        [Newtonsoft.Json.JsonProperty("catalog_display_mode")]
        public object CatalogDisplayMode { get; set; }

        /// <summary>
        /// Stock Quantity Display Mode
        /// */ [doc->checkbox]
        /// [json=stock_quantity_display_mode])]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("stock_quantity_display_mode")]
        public object StockQuantityDisplayMode { get; set; }

        /// <summary>
        /// Stock Quantity Display rough quantities
        /// */ [doc->checkbox]
        /// [json=stock_quantity_display_rough_quantities_mode])]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("stock_quantity_display_rough_quantities_mode")]
        public object StockQuantityDisplayRoughQuantitiesMode { get; set; }



        /// <summary>
        /// Stock Quantity Display Location Mode Locations
        /// */ [doc->checkbox]
        /// [json=stock_quantity_display_location_mode_locations])]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("stock_quantity_display_location_mode_locations")]
        public object StockQuantityDisplayLocationModeLocations { get; set; }

        /// <summary>
        /// Display base uom of each product only
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_base_uom_only")]
        public bool ShowBaseUomOnly { get; set; }

        /// <summary>
        /// Display Base Unit Price
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_base_unit_price")]
        public bool ShowBaseUnitPrice { get; set; }

        /// <summary>
        /// Show Branch Inventory Details
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_branch_inventory_details")]
        public bool ShowBranchInventoryDetails { get; set; }


        /// <summary>
        /// Position in-stock products first
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_instock_products_first")]
        public bool ShowInstockProductsFirst { get; set; }


        /// <summary>
        /// Show Inventory Information to Unauthorized Users
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_unauthorized_users_inventory_information")]
        public bool ShowUnauthorizedUsersInventoryInformation { get; set; }


        /// <summary>
        /// Always display out-of-stock products
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_outofstock_products")]
        public bool ShowOutofstockProducts { get; set; }

        /// <summary>
        /// Show price information to unauthorized users
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_unauthorized_users_price_information")]
        public bool ShowUnauthorizedUsersPriceInformation { get; set; }


        /// <summary>
        /// Maps each key under the JSON "show_stock_quantity" object to its raw string value.
        /// Values stay unparsed, so any reading of them is left to the caller.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_stock_quantity")]
        public Dictionary<string, string> ShowStockQuantity { get; set; }


        /// <summary>
        /// Show HQ Stock Quantity
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_hq_stock_quantity")]
        public bool ShowHqStockQuantity { get; set; }


        /// <summary>
        /// HQ Stock Quantity Page Title
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hq_stock_quantity_title")]
        public object HqStockQuantityTitle { get; set; }

        /// <summary>
        /// Backoder Available Message*/ [doc->textarea->warning-1]
        /// [description->HTML content allowed]
        /// [json=backorder_available_message]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("backorder_available_message")]
        public string BackorderAvailableMessage { get; set; }

        /// <summary>
        /// Share catalog inventory during ordering/trading with these branches
        /// </summary>
        [Newtonsoft.Json.JsonProperty("share_branch_ids_inventory_during_ordering")]
        public IList<int> ShareBranchIdsInventoryDuringOrdering { get; set; }

        /// <summary>
        /// Hold pending orders stock for
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hold_pending_orders_stock_minutes")]
        public object HoldPendingOrdersStockMinutes { get; set; }// Hold stock for pending orders for ... minutes
        /// <summary>
        /// The JSON attribute sits above the doc comment here. The property is still mapped to
        /// "enable_negative_product_price", and the value stays an untyped object, so callers must
        /// inspect its runtime type.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_negative_product_price")]
        /// <summary>
        /// Enable Negative Product Price
        /// </summary>
        public object EnableNegativeProductPrice { get; set; }

        /// <summary>
        /// Keys are app type names in lower case, matched against AppType by IsHidingPrice. Per-app
        /// values decide whether prices are hidden.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("hide_prices")]
        /// <summary>
        /// Hide Product Prices
        /// </summary>
        public Dictionary<string, bool> HidePrices { get; set; }

        /// <summary>
        /// Answers whether prices are hidden for the given app type. A null or empty HidePrices, or
        /// a missing key, means prices are shown (false), so a site that never sent "hide_prices"
        /// hides nothing.
        /// </summary>
        public bool IsHidingPrice(AppType appType)
        {
            // Substitutes an empty map for a null one, so the lookups below never dereference
            // null.
            Dictionary<string, bool> temp = HidePrices ?? new Dictionary<string, bool>();
            if (temp.Count <= 0)
            {
                return false;
            }

            // The enum name is lower-cased before lookup. For example, an AppType member named
            // "Mobile" matches the key "mobile". Keys sent in any other casing are never found,
            // because the dictionary uses the default case-sensitive comparer.
            string key = appType.ToString().ToLower();
            if (!temp.ContainsKey(key))
            {
                return false;
            }

            // Safe to index directly because ContainsKey was checked above.
            return temp[key];

        }

        /// <summary>
        /// Enable Show Price Setting
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_show_price_setting")]
        public object EnableShowPriceSetting { get; set; }

        /// <summary>
        /// settings
        /// */ [doc->textfield]
        /// [title->Title to show at "Product Pricing Labels" when "hide_prices" is enabled]
        /// [json=product_pricing_label_title]
        /// </summary>
        [Newtonsoft.Json.JsonProperty("product_pricing_label_title")]
        public object ProductPricingLabelTitle { get; set; }


        /// <summary>
        /// Allow Users To Add Missing Free of Charge/Complimentary Line Items
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_adding_foc_line_items")]
        public WpCloudAppToShow EnableAddingFocLineItems { get; set; }


        /// <summary>
        /// Cross-sells Message
        /// </summary>
        [Newtonsoft.Json.JsonProperty("crosssells_message")]
        public object CrosssellsMessage { get; set; }

        /// <summary>
        /// Enable Application/Site Products Visibilities
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_app_product_visibility")]
        public bool EnableAppProductVisibility { get; set; }


        /// <summary>
        /// Allow Unauthorized Users To Browse Catalog
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_unauthorized_users_browse_catalog")]
        public bool EnableUnauthorizedUsersBrowseCatalog { get; set; }

        /// <summary>
        /// Kept as an untyped object because its JSON shape is not fixed by this model.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_product_history")]
        public object ShowProductHistory { get; set; }

        /// <summary>
        /// Untyped for the same reason as ShowProductHistory.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("show_product_history_order_statuses")]
        public object ShowProductHistoryOrderStatuses { get; set; }


        /// <summary>
        /// Enable Subclasses
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_subclasses")]
        public bool EnableSubclasses { get; set; }

        /// <summary>
        /// Enforce Subclasses
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enforce_subclass")]
        public bool EnforceSubclass { get; set; }

        /// <summary>
        /// Enable Frequently Purchased Products Block
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_frequently_purchased_products")]
        public bool EnableFrequentlyPurchasedProducts { get; set; }

        /// <summary>
        /// Frequently Purchased Products Tracking Period Days
        /// </summary>
        [Newtonsoft.Json.JsonProperty("frequently_purchased_products_days")]
        public int FrequentlyPurchasedProductsDays { get; set; }

        /// <summary>
        /// Frequently Purchased Products Minimum Order Count
        /// </summary>
        [Newtonsoft.Json.JsonProperty("frequently_purchased_products_times")]
        public int FrequentlyPurchasedProductsTimes { get; set; }
        /// <summary>
        /// Nullable so that an absent or null "preload_product_images" stays distinguishable from
        /// an explicit false.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("preload_product_images")]
        public bool? PreloadProductImages { get; set; }
        /// <summary>
        /// Manually Download All Products
        /// </summary>
        [Newtonsoft.Json.JsonProperty("manually_download_all_products")]
        public WpCloudAppToShow ManuallyDownloadAllProducts { get; set; }



        /// <summary>
        /// Flatten Products by Attributes
        /// </summary>
        [Newtonsoft.Json.JsonProperty("qualedor_flatten_products_by_attribute")]
        public bool QualedorFlattenProductsByAttribute { get; set; }

        /// <summary>
        /// Enable Toggle Display Prices Tax Inclusivity
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cyravik_enable_toggle_display_prices_tax_inclusivity")]
        public bool CyravikEnableToggleDisplayPricesTaxInclusivity { get; set; }

        /// <summary>
        /// Enable Full Text Search
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_full_text_search")]
        public bool EnableFullTextSearch { get; set; }

        /// <summary>
        /// Price Book
        /// </summary>
        [Newtonsoft.Json.JsonProperty("download_price_book_manually")]
        public bool DownloadPriceBookManually { get; set; }

        /// <summary>
        /// Enable Trade Agreement Visibility
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_trade_agreement_visibility")]
        public bool IsEnableTradeAgreementVisibility { get; set; }

        /// <summary>
        /// Enable Add to Cart Popup
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enable_add_to_cart_popup")]
        public bool EnableAddToCartPopup { get; set; }

        /// <summary>
        /// Backorder Products with Insufficient Stocks
        /// </summary>
        [Newtonsoft.Json.JsonProperty("van_sales_backorders_allowed_overwrite")]
        public bool? VanSalesBackordersAllowedOverwrite { get; set; }

        /// <summary>
        /// Remove HTML Tags from Product Name
        /// </summary>
        [Newtonsoft.Json.JsonProperty("remove_html_from_product_name")]
        public bool RemoveHtmlFromProductName { get; set; }

        /// <summary>
        /// Ignore Non-Alphanumeric Characters During Search
        /// </summary>
        [Newtonsoft.Json.JsonProperty("ignore_non_alphanumeric_characters_during_search")]
        public bool IgnoreNonAlphaNumericCharactersDuringSearch { get; set; }
    }
}
