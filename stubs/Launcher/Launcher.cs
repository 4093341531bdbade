// Stand-in for the Android host's part (no Android here): loads the app assembly as Android would load the
// installed app, and starts it through AppHost.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace AndroidLauncher
{
    public static class Launcher
    {
        /// <summary>The app assembly the launcher starts when no path is given; looked for beside the launcher.</summary>
        public const string DefaultAppAssembly = "Alvevo.Arclight.Inventory.Droid.dll";

        /// <summary>Starts the app in this assembly; returns the running host.</summary>
        public static AppHost Run(Assembly appAssembly, AppHostOptions options = null) =>
            new AppHost(appAssembly, options).Start();

        /// <summary>Loads the app assembly from a path (its neighbours resolve from the same folder) and starts it.</summary>
        public static AppHost Run(string appAssemblyPath, AppHostOptions options = null) =>
            Run(Load(appAssemblyPath), options);

        public static Assembly Load(string appAssemblyPath)
        {
            var path = Path.GetFullPath(appAssemblyPath ?? Path.Combine(AppContext.BaseDirectory, DefaultAppAssembly));
            if (!File.Exists(path))
                throw new FileNotFoundException("App assembly not found; build Alvevo.Arclight.Inventory.Droid or pass its path.", path);
            var folder = Path.GetDirectoryName(path);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                var candidate = Path.Combine(folder, name.Name + ".dll");
                return File.Exists(candidate) ? context.LoadFromAssemblyPath(candidate) : null;
            };
            var name = AssemblyName.GetAssemblyName(path);
            try
            {
                // Already beside the launcher (project reference): the same copy the launcher would bind to.
                var loaded = Assembly.Load(name);
                if (string.Equals(Path.GetFullPath(loaded.Location), path, StringComparison.OrdinalIgnoreCase))
                    return loaded;
            }
            catch (FileNotFoundException)
            {
            }
            return AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        }
    }
}
