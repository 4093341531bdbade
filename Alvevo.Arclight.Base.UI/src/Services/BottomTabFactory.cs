/*
 * Builds the ordered lists of bottom tabs shown for each kind of user: direct, consumer, rep,
 * inventory and drive. Each tab is a static property that pairs a label, a string literal, a page
 * segment view type, a view model type and, for stock tabs, a start parameter. Each list builder
 * picks tabs by its boolean flags and adds them in a fixed order, so the position of each Add call
 * sets where that tab appears on screen.
 */
using System;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Alvevo.Arclight.Base.UI.Pages.History;
using Alvevo.Arclight.Base.UI.Views.PageSegments;

namespace Alvevo.Arclight.Base.UI.Services
{
    public static class BottomTabFactory
    {
        /// <summary>
        /// Every tab property is expression-bodied, so each read builds a new BottomTabMeta, and
        /// two reads of the same tab never return the same object.
        /// </summary>
        public static BottomTabMeta SuppliersTab =>
            new(AppResource.Catalog,
                "\uE83F", 
                typeof(SupplierHomePageSegmentView),
                typeof(SupplierHomeViewModel));
        
        public static BottomTabMeta CustomersTab =>
            new(AppResource.Customers,
                "\uE87E", 
                typeof(CustomersPageSegmentView),
                typeof(CustomersViewModel));
        
        public static BottomTabMeta ToDoTab =>
            new(AppResource.Schedule,
                "\uE8D5", 
                typeof(ToDoPageSegmentView),
                typeof(ToDoViewModel));
        
        public static BottomTabMeta PerformTaskTab =>
            new(AppResource.Tasks,
                "\uE86A", 
                typeof(PerformTaskPageSegmentView),
                typeof(PerformTaskViewModel));
        
        public static BottomTabMeta PaymentTab =>
            new(AppResource.Payment,
                "\uE854", 
                typeof(PaymentPageSegmentView),
                typeof(PaymentViewModel));
        
        public static BottomTabMeta HistoryTab =>
            new(AppResource.History,
                "\uE870", 
                typeof(HistoryPageSegmentView),
                typeof(HistoryViewModel));
        
        public static BottomTabMeta SettingsTab =>
            new(AppResource.Settings,
                "\uE837", 
                typeof(MorePageSegmentView),
                typeof(MoreViewModel));

        /// <summary>
        /// The label is a fixed string here and is not read from AppResource like most other tabs.
        /// </summary>
        public static BottomTabMeta MangoMartTab =>
            new("Mango",
                "\uE894", 
                typeof(MangoCreditPageSegmentView),
                typeof(MangoCreditViewModel));
        
        public static BottomTabMeta StockCountTab =>
            new(AppResource.Count,
                "\uE818",
                typeof(StockCountPageSegmentView),
                typeof(StockCountViewModel));
        
        private static BottomTabMeta ManufactureTab =>
            new(AppResource.Manufacture,
                "\uE948",
                typeof(StockCountPageSegmentView),
                typeof(ManufactureViewModel));
        
        /// <summary>
        /// StockInTab and StockOutTab use the same view and view model types and differ only in the
        /// InventoryMode of the StockOperationCartParameter passed as the fifth argument.
        /// </summary>
        public static BottomTabMeta StockInTab =>
            new(AppResource.In,
                "\uE819",
                typeof(StockOperationCartPageSegmentView),
                typeof(StockOperationCartViewModel),
                new StockOperationCartParameter(null, InventoryMode.StockIn));
        
        public static BottomTabMeta StockOutTab =>
            new(AppResource.Out,
                "\uE81B",
                typeof(StockOperationCartPageSegmentView),
                typeof(StockOperationCartViewModel),
                new StockOperationCartParameter(null, InventoryMode.StockOut));
        
        
        /// <summary>
        /// HomeTab and NewHomeTab share the label and string literal but open different views and
        /// view models; GetConsumerTabs uses HomeTab, and the new-home rep list uses NewHomeTab.
        /// </summary>
        public static BottomTabMeta HomeTab =>
            new("Home",
                "\uE8E2",
                typeof(HomePageSegmentView),
                typeof(HomeViewModel));

        public static BottomTabMeta NewHomeTab =>
            new("Home",
                "\uE8E2",
                typeof(NewHomePageSegmentView),
                typeof(NewHomeViewModel));
        /// <summary>
        /// Suppliers always comes first and Settings always comes last, and each flag adds one tab
        /// between them in a fixed order. With all flags false the result is [Suppliers, Settings];
        /// with only payment and document groups true it is [Suppliers, Payment, History,
        /// Settings].
        /// </summary>
        internal static List<BottomTabMeta> GetDirectTabs(
            bool canViewPerformTaskPage,
            bool canViewPaymentPage,
            bool hasDocumentViewGroups,
            bool canViewMangoCreditPage,
            bool canViewCustomerTab)
        {
            var result = new List<BottomTabMeta> {SuppliersTab};
            if (canViewPerformTaskPage)
            {
                result.Add(PerformTaskTab);
            }
            
            if (canViewPaymentPage)
            {
                result.Add(PaymentTab);
            }
            
            if (canViewCustomerTab)
            {
                result.Add(CustomersTab);
            }
            
            if (hasDocumentViewGroups)
            {
                result.Add(HistoryTab);
            }
            
            if (canViewMangoCreditPage)
            {
                result.Add(MangoMartTab);
            }
            
            result.Add(SettingsTab);

            return result;
        }
        
        public static List<BottomTabMeta> GetConsumerTabs() =>
            new List<BottomTabMeta> {HomeTab, SuppliersTab, HistoryTab, SettingsTab};

        /// <summary>
        /// isLoadingNewHomePage only selects which builder runs; canViewToDo is passed through
        /// unchanged.
        /// </summary>
        public static List<BottomTabMeta> GetRepTabs(bool canViewToDo, bool isLoadingNewHomePage) =>
            isLoadingNewHomePage
                ? GetRepTabsForNewHomePage(canViewToDo)
                : GetRepTabsForOldSupplierPage(canViewToDo);
        
        public static List<BottomTabMeta> GetRepTabsForOldSupplierPage(bool canViewToDo)
        {
            var result = new List<BottomTabMeta>();
            if (canViewToDo)
            {
                result.Add(ToDoTab);
            }
            result.Add(SuppliersTab);
            
            result.Add(PerformTaskTab);
            result.Add(CustomersTab);
            result.Add(HistoryTab);
            result.Add(SettingsTab);
            return result;
        }
        
        private static List<BottomTabMeta> GetRepTabsForNewHomePage(bool canViewToDo)
        {
            var result = new List<BottomTabMeta>();
            result.Add(NewHomeTab);
            
            if (canViewToDo)
            {
                result.Add(ToDoTab);
            }
            result.Add(SuppliersTab);

            result.Add(PerformTaskTab);
            result.Add(CustomersTab);
            result.Add(HistoryTab);

            return result;
        }

        public static List<BottomTabMeta> GetInventoryTabs(bool canOpenManufacturePage)
        {
            var result = new List<BottomTabMeta> {StockInTab, StockOutTab, StockCountTab, HistoryTab, SettingsTab};
            // Insert at index 0 puts PerformTask ahead of the stock tabs: with the flag true the
            // order is [PerformTask, In, Out, Count, History, Settings].
            if(canOpenManufacturePage)
                result.Insert(0, PerformTaskTab);
            return result;
        }

        /// <summary>
        /// Always returns the same four tabs in the same order.
        /// </summary>
        public static List<BottomTabMeta> GetDriveTabs()
        {
            return new List<BottomTabMeta> {ToDoTab, PerformTaskTab, HistoryTab, SettingsTab};
        }
    }
}
