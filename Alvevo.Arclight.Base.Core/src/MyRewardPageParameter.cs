/*
 * Immutable holder for one MustShowPast flag, fixed at construction.
 */
namespace Alvevo.Arclight.Base.Core
{
    public class MyRewardPageParameter
    {
        public MyRewardPageParameter(bool mustShowPast)
        {
            MustShowPast = mustShowPast;
        }
        public bool MustShowPast { get; }
    }
}
