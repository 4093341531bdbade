/*
 * Describes one requirement with its type and eligibility. The four type constants use nameof, so
 * each value equals its own constant name; for example, QuantityRequirementType holds
 * "QuantityRequirementType".
 */
namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class CompositeComponentRequirement
    {
        public const string QuantityRequirementType = nameof(QuantityRequirementType);
        public const string MinimumOrderRequirementType = nameof(MinimumOrderRequirementType);
        public const string PWPMinimumOrderRequirementType = nameof(PWPMinimumOrderRequirementType);
        public const string DifferentSKURequirementType = nameof(DifferentSKURequirementType);
        public string Requirement { get; set; }

        public string RequirementType { get; set; }

        public bool IsEligible { get; set; }
    }
}
