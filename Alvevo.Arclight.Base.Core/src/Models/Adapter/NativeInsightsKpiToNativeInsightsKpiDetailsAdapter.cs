/*
 * Turns a list of named KPI entries into one details object with four decimal totals, choosing
 * each entry by its exact metric label.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.NativeInsights;

namespace Alvevo.Arclight.Base.Core.Models.Adapter
{
    public class NativeInsightsKpiToNativeInsightsKpiDetailsAdapter : IAdapter<NativeInsightsKpi, NativeInsightsKpiDetails>
    {
        public NativeInsightsKpiDetails ConvertTo(NativeInsightsKpi nativeInsightsKpi)
        {
            var kpiDatas = nativeInsightsKpi.Values;
            // Null or empty Values gives null, not an all-zero details object, so callers must
            // handle null.
            if (kpiDatas.IsNullOrEmpty())
            {
                return null;
            }

            // Each total starts at zero, so a metric missing from the list comes out as 0.
            var targetSales = default(decimal);
            var targetCollection = default(decimal);
            var actualSales = default(decimal);
            var actualCollection = default(decimal);
            
            foreach (var data in kpiDatas)
            {
                // Labels must match exactly, including case. Unknown labels are skipped. A
                // repeated label keeps its last value: "Actual Sales" entries of 100 and then 150
                // give ActualSales 150.
                switch (data.Metric)
                {
                    case "Sales target":
                        targetSales = data.Value;
                        break;
                    case "Collection target":
                        targetCollection = data.Value;
                        break;
                    case "Actual Sales":
                        actualSales = data.Value;
                        break;
                    case "Actual Collection":
                        actualCollection = data.Value;
                        break;
                }
            }

            return new NativeInsightsKpiDetails
            {
                TargetSales = targetSales,
                TargetCollection = targetCollection,
                ActualSales = actualSales,
                ActualCollection = actualCollection
            };
        }
        public NativeInsightsKpi ConvertTo(NativeInsightsKpiDetails obj)
        {
            throw new NotImplementedException();
        }

    }
}
