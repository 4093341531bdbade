// Stand-in for MvvmCross (not served here): the static entry point Mvx (IoCProvider, Resolve).
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        private static readonly object Gate = new object();
        private static IMvxIoCProvider _ioCProvider;

        /// <summary>The container; created on first use (setup creates it before anything else).</summary>
        public static IMvxIoCProvider IoCProvider
        {
            get
            {
                lock (Gate)
                    return _ioCProvider ?? (_ioCProvider = new MvxIoCContainer());
            }
            set
            {
                lock (Gate)
                    _ioCProvider = value;
            }
        }

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();
    }

    /// <summary>Debug trace of the stand-in (standard error).</summary>
    internal static class MvxTrace
    {
        public static void Write(string message) => System.Console.Error.WriteLine("[mvx] " + message);
    }
}
