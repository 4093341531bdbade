// Stand-in for MvvmCross.Forms (not served here): namespaces the code names in `using` lines without
// using anything from them here; each is declared so those lines compile.
namespace MvvmCross.Forms.Commands { internal static class NamespaceAnchor { } }
namespace MvvmCross.Forms.Views.Reflection { internal static class NamespaceAnchor { } }
