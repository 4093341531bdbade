/*
 * Has no data members, so an instance conveys nothing beyond its type.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class QuestionTaskParameter
    {
        public QuestionTaskParameter()
        {
        }
    }
}
