// Stand-in for MvvmCross (not served here): namespaces the code names in `using` lines without using
// anything from them here; each is declared so those lines compile.
namespace MvvmCross.Logging { internal static class NamespaceAnchor { } }
namespace MvvmCross.WeakSubscription { internal static class NamespaceAnchor { } }
namespace MvvmCross.Commands { internal static class NamespaceAnchor { } }
namespace MvvmCross.Views { internal static class NamespaceAnchor { } }
namespace MvvmCross.UI { internal static class NamespaceAnchor { } }
namespace MvvmCross.Events { internal static class NamespaceAnchor { } }
namespace MvvmCross.Localization { internal static class NamespaceAnchor { } }
namespace MvvmCross.Binding.Bindings { internal static class NamespaceAnchor { } }
namespace MvvmCross.Binding.Bindings.Target.Construction { internal static class NamespaceAnchor { } }
namespace MvvmCross.BindOverloads.Binders { internal static class NamespaceAnchor { } }
namespace MvvmCross.Plugin.WebBrowser { internal static class NamespaceAnchor { } }
namespace MvvmCross.Plugins.Messenger { internal static class NamespaceAnchor { } }
