using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Alvevo.Tests.Start
{
    /// <summary>
    /// Starts the app as Android would - the launcher creates the MainLauncher activity
    /// (SplashActivity), which starts MainActivity - in a process of its own, so its app-wide
    /// state (IoC, Forms, the setup) stays apart from the other tests.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void SignedOutUserStartsOnSignInPage()
        {
            var data = Path.Combine(TestEnvironment.Root, "start-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", "Launcher.dll --seconds 60")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["HOME"] = data;
            start.Environment["ALVEVO_DATA_DIR"] = Path.Combine(data, "data");

            using var launcher = Process.Start(start);
            launcher.StandardInput.Close();
            var errors = launcher.StandardError.ReadToEndAsync();
            var output = launcher.StandardOutput.ReadToEnd();
            Assert.True(launcher.WaitForExit(120_000));

            Assert.Contains("[activity] start: Alvevo.Arclight.Inventory.Droid.Views.SplashActivity", output);
            Assert.Contains("[activity] start: Alvevo.Arclight.Inventory.Droid.MainActivity", output);
            Assert.Contains("[page] Alvevo.Arclight.Base.UI.Pages.SignInPage | title: Sign in | view model: Alvevo.Arclight.Base.Core.ViewModels.SignInViewModel", output);
            Assert.DoesNotContain("[crash]", output);
            Assert.Equal(0, launcher.ExitCode);
            Assert.DoesNotContain("Exception", errors.Result);
        }
    }
}
