/*
 * A view model for an insights screen that runs in a "sales" or "collection" mode, both taken from
 * the navigation parameter along with the overall analysis data. Initialize checks that analysis
 * data exists, then picks the build steps by mode: sales fills the monthly bar chart plus the
 * ranked top customer and top product lists, and collection fills only the chart. Title, month
 * name, total amount and KPI are not stored; they are worked out from the parameter on every read.
 * Each settable property raises change notification so bound chart and list controls refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;
using Alvevo.Arclight.Base.Core.Models.NativeInsightsV2;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;
using Syncfusion.SfChart.XForms;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class NewNativeInsightsViewModel : BaseViewModel<NewNativeInsightsParameter>
    {
        /// <summary>
        /// Any mode string containing "sales" gets the sales title; every other mode, including an
        /// unknown one, gets the collection title.
        /// </summary>
        public override string Title { get => GetInsightsMode.Contains("sales")
                    ? AppResource.InsightsTitleForSales
                    : AppResource.InsightsTitleForCollection; }

        public string GetInsightsMode { get => InitialParameter.InsightsMode; }
        public string CurrencySymbol { get => Settings?.CurrencySymbol ?? string.Empty; }
        /// <summary>
        /// This is derived from InsightsBarChart, so that property's setter raises this
        /// notification too. It is false while the chart's value list is null or holds no entries.
        /// </summary>
        public bool HasInsightsBarChart { get => InsightsBarChart.NativeInsightsChartDataValues != null
                && InsightsBarChart.NativeInsightsChartDataValues.Count > 0; }
        public bool IsTopCustomersAndProductsVisible { get => GetInsightsMode.Contains("sales"); }
        public NativeInsightsOverallAnalysisModel NativeInsightsOverallAnalysis { get => InitialParameter.NativeInsightsOverallAnalysis; }
        /// <summary>
        /// This is rebuilt on every read through GetNativeInsightsKpi, so it always reflects the
        /// current parameter data.
        /// </summary>
        public NativeInsightsKpiModel NativeInsightsKpi { get => GetNativeInsightsKpi(); }

        /// <summary>
        /// The chart starts with an empty value list so HasInsightsBarChart reads false before
        /// InitializeChart runs.
        /// </summary>
        NativeInsightsChartData nativeInsightsBarChart = new NativeInsightsChartData()
        {
            NativeInsightsChartDataValues = new List<NativeInsightsChartDataValue>(),
        };
        public NativeInsightsChartData InsightsBarChart
        {
            get => nativeInsightsBarChart;
            set
            {
                // Assigning the same instance again raises no notification; the other setters
                // below follow the same rule.
                if (Equals(nativeInsightsBarChart, value))
                    return;

                nativeInsightsBarChart = value;
                RaisePropertyChanged(() => HasInsightsBarChart);
                RaisePropertyChanged(() => InsightsBarChart);
            }
        }

        /// <summary>
        /// This is seeded with one gray entry for the state before any data. InitializeChart clears
        /// it and adds one color per month bar.
        /// </summary>
        ChartColorCollection chartColorCollection = new ChartColorCollection() {
            Enums.ColorStyle.Gray300
        };
        public ChartColorCollection ChartColors
        {
            get => chartColorCollection;
            set
            {
                if (Equals(chartColorCollection, value))
                    return;

                chartColorCollection = value;
                RaisePropertyChanged(() => ChartColors);
            }
        }

        ChartGradientColorCollection chartGradientColorCollection = new ChartGradientColorCollection();
        public ChartGradientColorCollection ChartGradientColors
        {
            get => chartGradientColorCollection;
            set
            {
                if (Equals(chartGradientColorCollection, value))
                    return;

                chartGradientColorCollection = value;
                RaisePropertyChanged(() => ChartGradientColors);
            }
        }

        ChartGradientColor chartBarUnselectedColors = new ChartGradientColor();
        public ChartGradientColor ChartBarUnselectedColors
        {
            get => chartBarUnselectedColors;
            set
            {
                if (Equals(chartBarUnselectedColors, value))
                    return;

                chartBarUnselectedColors = value;
                RaisePropertyChanged(() => ChartBarUnselectedColors);
            }
        }

        ChartGradientColor chartBarSelectedColors = new ChartGradientColor();
        public ChartGradientColor ChartBarSelectedColors
        {
            get => chartBarSelectedColors;
            set
            {
                if (Equals(chartBarSelectedColors, value))
                    return;

                chartBarSelectedColors = value;
                RaisePropertyChanged(() => ChartBarSelectedColors);
            }
        }

        /// <summary>
        /// InitializeChart appends one entry per month here, and the same list instance becomes the
        /// chart's NativeInsightsChartDataValues.
        /// </summary>
        IList<NativeInsightsChartDataValue> insightChartDataValue = new List<NativeInsightsChartDataValue>();
        public IList<NativeInsightsChartDataValue> InsightsBarChartDataValue
        {
            get => insightChartDataValue;
            set
            {
                if (Equals(InsightsBarChartDataValue, value))
                    return;

                insightChartDataValue = value;
                RaisePropertyChanged(() => InsightsBarChartDataValue);
            }
        }

        ObservableCollection<TopInsightCustomerProductItemViewModel> topCustomersList = new ObservableCollection<TopInsightCustomerProductItemViewModel>();
        public ObservableCollection<TopInsightCustomerProductItemViewModel> TopCustomersList
        {
            get => topCustomersList;
            set
            {
                if (Equals(TopCustomersList, value))
                    return;

                topCustomersList = value;
                RaisePropertyChanged(() => TopCustomersList);
            }
        }

        ObservableCollection<TopInsightCustomerProductItemViewModel> topProductsList = new ObservableCollection<TopInsightCustomerProductItemViewModel>();
        public ObservableCollection<TopInsightCustomerProductItemViewModel> TopProductsList
        {
            get => topProductsList;
            set
            {
                if (Equals(TopProductsList, value))
                    return;

                topProductsList = value;
                RaisePropertyChanged(() => TopProductsList);
            }
        }

        public string MonthName { get => GetMonthName(); }

        public string TotalAmountText { get => GetTotalAmount(GetInsightsMode); }

        /// <summary>
        /// This sets how many ranked rows each top list shows. The builders use it as an exclusive
        /// upper bound on the 1-based row index.
        /// </summary>
        int topCustomerAndProductCount = 10;
        public int TopCustomerAndProductCount
        {
            get => topCustomerAndProductCount;
            set
            {
                if (topCustomerAndProductCount == value)
                    return;

                topCustomerAndProductCount = value;
                RaisePropertyChanged(() => TopCustomerAndProductCount);
            }
        }

        public override Task Initialize()
        {
            // Without overall analysis data no chart or list is built, and the screen keeps its
            // empty defaults.
            if(NativeInsightsOverallAnalysis != null)
            {
                InitializeNativeInsights(GetInsightsMode);
            }

            return base.Initialize();
        }

        /// <summary>
        /// These cases need an exact "sales" or "collection" match, while Title and
        /// IsTopCustomersAndProductsVisible only check that the mode contains "sales". Any other
        /// mode builds nothing.
        /// </summary>
        public void InitializeNativeInsights(string insightMode)
        {
            switch (insightMode)
            {
                case "sales":
                    InitializeNativeInsightsSales();
                    break;
                case "collection":
                    InitializeNativeInsightsCollection();
                    break;
            }
        }

        public void InitializeNativeInsightsSales()
        {
            InitializeChart();
            InitializeTopCustomers();
            InitializeTopProducts();
        }

        public void InitializeNativeInsightsCollection()
        {
            InitializeChart();
        }

        public void InitializeChart()
        {
            // The chart is skipped entirely when the KPI list has nothing, because the chart's
            // title and total come from the first KPI entry.
            if (NativeInsightsOverallAnalysis.KPI.IsNullOrEmpty())
                return;

            var date        = DateTime.Now;
            var isSales     = GetInsightsMode.Contains("sales");
            var monthValues = isSales
                            ? NativeInsightsOverallAnalysis.MonthlySales
                            : NativeInsightsOverallAnalysis.MonthlyCollection;

            // Clearing removes the seeded gray entry, so the color list lines up one-to-one with
            // the month bars added below.
            ChartColors.Clear();

            foreach(var item in monthValues)
            {
                // The bar for the current calendar month gets the highlight color and every other
                // month is gray. For example, if today falls in the third month of 2024, only the
                // entry with Year 2024 and Month 3 is highlighted.
                var chartColor = item.Year == date.Year && item.Month == date.Month
                                ? Enums.ColorStyle.HeaderGradientColor2
                                : Enums.ColorStyle.Gray300;

                ChartColors.Add(chartColor);
                var chartDataValue = new NativeInsightsChartDataValue
                {
                    InsightsItemYear                = $"{item.Year}",
                    InsightsPeriodValue             = item.Month
                };

                // Only one amount field is set, matching the mode, so the chart binds to whichever
                // field the current mode uses.
                if (isSales)
                    chartDataValue.InsightsSalesAmountItemValue = item.Total;
                else
                    chartDataValue.InsightsCollectionAmountItemValue = item.Total;

                InsightsBarChartDataValue.Add(chartDataValue);
            }

            var monthName = CultureInfo.CurrentCulture.DateTimeFormat
                                      .GetMonthName(NativeInsightsKpi.Month);

            // Assigning a new instance passes the reference check in the setter, so
            // HasInsightsBarChart and InsightsBarChart are both raised.
            InsightsBarChart = new NativeInsightsChartData
            {
                TitleName                   = monthName,
                CurrencySymbol              = Settings.CurrencySymbol,
                TotalAmount                 = isSales ? NativeInsightsKpi.ActualSales : NativeInsightsKpi.ActualCollection,
                NativeInsightsChartDataValues = InsightsBarChartDataValue,
                NativeInsightsDateType      = "month"
            };

            RaisePropertyChanged(() => HasInsightsBarChart);
        }

        public void InitializeTopCustomers()
        {
            if (NativeInsightsOverallAnalysis.MonthlyTopCustomers.IsNullOrEmpty())
                return;

            var items = NativeInsightsOverallAnalysis.MonthlyTopCustomers;

            // Rows are sorted by Position only when every item has one. If any Position is
            // missing, the source order is kept as it is.
            if (!items.Any(i => !i.Position.HasValue))
                items = items.OrderBy(i => i.Position).ToList();

            var itemIndex = 1;
            // With the default count of 10, countMax is 11. Source items fill indexes 1 to 10 and
            // the loop breaks once the index reaches 11.
            var countMax  = TopCustomerAndProductCount + 1;

            // Each row's IndexNumber is its 1-based rank after the optional sort, not the item's
            // Position value.
            foreach (var item in items)
            {
                if (itemIndex == countMax)
                    break;

                var viewModel = new TopInsightCustomerProductItemViewModel
                {
                    IndexNumber    = itemIndex,
                    Name           = item.CompanyName,
                    CurrencySymbol = Settings.CurrencySymbol,
                    TotalAmount    = item.Total,
                    GrowthValue    = GetGrowthValue(item.Change),
                    GrowthState    = GetGrowthState(item.Change)
                };
                TopCustomersList.Add(viewModel);
                itemIndex++;
            }

            // For maintanin up to 10 items in the list, even it is empty.
            while (itemIndex < countMax)
            {
                TopCustomersList.Add(new TopInsightCustomerProductItemViewModel
                {
                    IndexNumber    = itemIndex,
                    Name           = $"- {AppResource.None} -",
                    CurrencySymbol = Settings.CurrencySymbol,
                    TotalAmount    = 0m,
                    GrowthValue    = GetGrowthValue(null, true),
                    GrowthState    = GetGrowthState(null)
                });
                itemIndex++;
            }
        }

        public void InitializeTopProducts()
        {
            if (NativeInsightsOverallAnalysis.MonthlyTopProducts.IsNullOrEmpty())
                return;

            var items = NativeInsightsOverallAnalysis.MonthlyTopProducts;

            // Same ordering rule as for customers: the list is sorted by Position only when every
            // item has one.
            if (!items.Any(i => !i.Position.HasValue))
                items = items.OrderBy(i => i.Position).ToList();

            var itemIndex = 1;
            // Same bound as for customers. With the default of 10, at most 10 product rows are
            // kept and shorter lists are padded up to 10.
            var countMax  = TopCustomerAndProductCount + 1;

            foreach (var item in items)
            {
                if (itemIndex == countMax)
                    break;

                var viewModel = new TopInsightCustomerProductItemViewModel
                {
                    IsProduct      = true,
                    IndexNumber    = itemIndex,
                    Name           = item.ProductName,
                    CurrencySymbol = Settings.CurrencySymbol,
                    TotalAmount    = item.Total,
                    ImageUrl       = item.ProductImageUrlSmall,
                    GrowthValue    = GetGrowthValue(item.Change),
                    GrowthState    = GetGrowthState(item.Change)
                };
                TopProductsList.Add(viewModel);
                itemIndex++;
            }

            // For maintanin up to 10 items in the list, even it is empty.
            while (itemIndex < countMax)
            {
                TopProductsList.Add(new TopInsightCustomerProductItemViewModel
                {
                    IsProduct      = true,
                    IndexNumber    = itemIndex,
                    Name           = $"- {AppResource.None} -",
                    CurrencySymbol = Settings.CurrencySymbol,
                    TotalAmount    = 0m,
                    GrowthValue    = GetGrowthValue(null, true),
                    GrowthState    = GetGrowthState(null)
                });
                itemIndex++;
            }
        }

        /// <summary>
        /// The number shown is always unsigned and the direction comes from GetGrowthState. For
        /// example, -5 gives "5" with "Decrease", and 0 gives a dash.
        /// </summary>
        string GetGrowthValue(int? growthChange, bool isNullEmpty = false)
        {
            // A null change on a real row means there is no previous figure, so it shows "New".
            // Placeholder rows pass isNullEmpty so they show a dash instead.
            if (!growthChange.HasValue)
            {
                return isNullEmpty
                     ? AppResource.Dash
                     : "New";
            }

            if (growthChange.HasValue && growthChange == 0)
                return AppResource.Dash;

            var value = Math.Abs(growthChange.Value);
            return $"{value}";
        }

        /// <summary>
        /// This maps the change to a state string: null gives "None", 0 gives "Remain", -3 gives
        /// "Decrease", and 7 gives "Increase".
        /// </summary>
        string GetGrowthState(int? growthChange)
        {
            if (!growthChange.HasValue)
                return "None";

            switch (growthChange)
            {
                case var _ when growthChange == 0:
                    return "Remain";
                case var _ when growthChange < 0:
                    return "Decrease";
                default:
                    return "Increase";
            }
        }

        /// <summary>
        /// The "N" format uses the current culture's separators with its default decimals. For
        /// example, 1234.5 shows as "1,234.50" under en-US. Any mode other than the two known ones
        /// shows a dash.
        /// </summary>
        string GetTotalAmount(string insightMode)
        {
            switch (insightMode)
            {
                case "sales":
                    return NativeInsightsKpi?.ActualSales.ToString("N") ?? string.Empty;
                case "collection":
                    return NativeInsightsKpi?.ActualCollection.ToString("N") ?? string.Empty;
                default:
                    return AppResource.Dash;
            }
        }

        string GetMonthName()
        {
            if (NativeInsightsOverallAnalysis == null || NativeInsightsKpi == null)
                return string.Empty;

            // A month of 0 means the KPI carries no month. It is caught here because
            // DateTimeFormatInfo.GetMonthName only accepts 1 to 13 and throws otherwise.
            if (NativeInsightsKpi.Month == 0)
                return string.Empty;

            var monthInt = DateTime.Now.Month;
            return CultureInfo.CurrentCulture.DateTimeFormat
                   .GetMonthName(NativeInsightsKpi?.Month ?? monthInt);
        }

        void InitializeBarColor()
        {
            ChartBarSelectedColors.GradientStops.Add(new ChartGradientStop { Offset = 0.0f, Color = Enums.ColorStyle.HeaderGradientColor1 });
            ChartBarSelectedColors.GradientStops.Add(new ChartGradientStop { Offset = 1.0f, Color = Enums.ColorStyle.HeaderGradientColor2 });

            ChartBarUnselectedColors.GradientStops.Add(new ChartGradientStop { Offset = 0.0f, Color = Enums.ColorStyle.Gray300 });
            ChartBarUnselectedColors.GradientStops.Add(new ChartGradientStop { Offset = 1.0f, Color = Enums.ColorStyle.Gray300 });
        }

        /// <summary>
        /// This returns the first KPI entry, or a fresh default model when there is no analysis or
        /// the KPI list is null or empty, so GetMonthName and GetTotalAmount have an object to
        /// read.
        /// </summary>
        NativeInsightsKpiModel GetNativeInsightsKpi()
        {
            if (NativeInsightsOverallAnalysis != null
                && NativeInsightsOverallAnalysis.KPI != null
                && NativeInsightsOverallAnalysis.KPI.Count() > 0)
                return NativeInsightsOverallAnalysis.KPI.FirstOrDefault();

            return new NativeInsightsKpiModel();
        }
    }
}
