// Stand-in for MvvmCross (not served here): the property injector, named by the Android head's linker hints.
namespace MvvmCross.IoC
{
    public class MvxPropertyInjector
    {
    }
}
