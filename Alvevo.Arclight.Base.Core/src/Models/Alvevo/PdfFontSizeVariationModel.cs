/*
 * Describes a rule with a priority, a comparison operator, a target column count and an amount to
 * decrease a PDF font size by.
 */
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class PdfFontSizeVariationModel
    {
        public int Priority { get; set; }

        public ComparisonOperatorType ComparisonOperatorType { get; set; }

        public int TargetColumnCount { get; set; }

        public int DecreaseFontSizeBy { get; set; }
    }
}
