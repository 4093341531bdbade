/*
 * Lists the three tabs of the delivery flow, with explicit values 0 to 2.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public enum EpodDeliveryFlowTab
    {
        Verify = 0,
        Confirmation = 1,
        Completed = 2
    }
}
