using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Alvevo.Tests
{
    /// <summary>
    /// Points the app's data folders (documents, where the LiteDB files live) at a fresh temporary
    /// folder before any test runs, so no test touches the user's own files.
    /// </summary>
    static class TestEnvironment
    {
        public static string Root { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Root = Path.Combine(Path.GetTempPath(), "alvevo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("HOME", Root);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Root);
            Environment.SetEnvironmentVariable("ALVEVO_DATA_DIR", Path.Combine(Root, "data"));
        }
    }
}
