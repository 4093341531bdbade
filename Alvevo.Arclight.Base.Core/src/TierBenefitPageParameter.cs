/*
 * Immutable holder for one IsShowingPendingApproval flag, fixed when the object is constructed.
 */
namespace Alvevo.Arclight.Base.Core
{
    public class TierBenefitPageParameter
    {
        public TierBenefitPageParameter(bool isShowingPendingApproval)
        {
            IsShowingPendingApproval = isShowingPendingApproval;
        }
        public bool IsShowingPendingApproval { get; }
    }
}
