// Stand-in for MvvmCross (not served here): the binding context, named by the Android head's linker hints.
using System;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxTaskBasedBindingContext : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
