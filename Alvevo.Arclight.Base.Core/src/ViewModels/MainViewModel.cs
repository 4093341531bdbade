/*
 * Gives BaseViewModel a fixed title, "Main", and nothing else.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        public override string Title => "Main";
    }
}
