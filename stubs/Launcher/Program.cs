// Stand-in for the Android home screen (no Android here): starts the Inventory app, prints the page shown
// after each change and each dialog, answers dialogs from standard input.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace AndroidLauncher
{
    public static class Program
    {
        private const string Usage =
            "usage: Launcher [path/to/Alvevo.Arclight.Inventory.Droid.dll] [--seconds N] [--settle S]\n" +
            "  Starts the app's [Activity(MainLauncher = true)] and prints each page shown and each dialog.\n" +
            "  Lines of standard input are taken one at a time, each once the app has been quiet for S seconds\n" +
            "  (default 2). While a dialog waits, a line answers it (a choice's number or text, or for a prompt the\n" +
            "  text; an empty line or back = cancel) unless it is show, push or wait; otherwise it is a verb,\n" +
            "  and the page is shown after it:\n" +
            Input.Verbs + "\n" +
            "  Ends at end of input (after S quiet seconds; later dialogs are cancelled), after N seconds,\n" +
            "  or when the app's last activity finishes.";

        public static int Main(string[] args)
        {
            string path = null;
            double? seconds = null;
            var settle = 2.0;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--seconds" when i + 1 < args.Length:
                        seconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "--settle" when i + 1 < args.Length:
                        settle = double.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine(Usage);
                        return 0;
                    default:
                        path = args[i];
                        break;
                }
            }

            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                Console.WriteLine("[crash] " + e.ExceptionObject);

            var input = new ConcurrentQueue<string>();
            var endOfInput = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    input.Enqueue(line);
                endOfInput = true;
            }) { IsBackground = true, Name = "stdin" };

            var started = DateTime.UtcNow;
            AppHost host;
            try
            {
                host = Launcher.Run(path);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[launcher] " + ex.Message);
                return 2;
            }
            reader.Start();
            var verbs = new Input(host);
            var showDue = false;

            while (true)
            {
                if (host.Crash != null)
                    return Exit(host, "the app crashed", 1);
                if (host.Finished)
                    return Exit(host, "the app has ended", 0);
                if (seconds.HasValue && (DateTime.UtcNow - started).TotalSeconds >= seconds.Value)
                    return Exit(host, $"{seconds.Value} seconds passed", 0);

                var quiet = host.IsIdle && (DateTime.UtcNow - host.LastChangeUtc).TotalSeconds >= settle;
                var dialog = host.PendingDialogs.FirstOrDefault();
                if (input.TryPeek(out var line) && dialog != null && !Input.IsVerbBeside(dialog, line))
                {
                    input.TryDequeue(out _);
                    var back = dialog.Kind != DialogKind.Prompt && string.Equals(line.Trim(), "back", StringComparison.OrdinalIgnoreCase);
                    showDue |= host.Answer(back ? "" : line);
                }
                else if (quiet)
                {
                    // The next line waits until the previous one's work has settled.
                    if (showDue)
                    {
                        showDue = false;
                        verbs.Show();
                    }
                    if (input.TryDequeue(out line))
                        showDue = verbs.Run(line);
                }

                if (endOfInput && input.Count == 0)
                {
                    // Once input has ended, every waiting dialog and any later one is cancelled.
                    // On Android a dialog stays open until the user answers it.
                    host.CancelDialogs = true;
                    host.CancelPendingDialogs();
                    if (host.IsIdle && (DateTime.UtcNow - host.LastChangeUtc).TotalSeconds >= settle)
                        return Exit(host, "end of input", 0);
                }
                Thread.Sleep(50);
            }
        }

        private static int Exit(AppHost host, string why, int code)
        {
            Console.WriteLine("[launcher] " + why);
            host.Stop();
            Console.Out.Flush();
            Environment.Exit(code);
            return code;
        }
    }
}
