/*
 * Holds a home page view model with an empty title and no other behaviour.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ConsumerHomePageViewModel : BaseViewModel
    {
        public ConsumerHomePageViewModel()
        {
        }

        public override string Title => string.Empty;
    }
}
