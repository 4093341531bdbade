using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Alvevo.Tests.Jobs
{
    /// <summary>
    /// A run of the app as a user makes it: the backend stand-in server (stubs/BackendServer, built beside the
    /// tests) on free ports and the launcher process (Launcher.dll, as the start test runs it) on a fresh data
    /// folder, reaching the server through its proxy and trusting its certificate. Lines are sent one at a
    /// time; WaitFor reads the launcher's output from where the last wait stopped. Disposing ends both.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(90);

        readonly Process server;
        readonly StringBuilder serverOutput = new StringBuilder();
        readonly StringBuilder output = new StringBuilder();
        readonly object gate = new object();
        readonly Dictionary<string, int> codesTaken = new Dictionary<string, int>();
        readonly int proxyPort;
        readonly int adminPort;
        readonly string certificate;
        Process launcher;
        int cursor;
        int sent;

        AppRun(string serverArgs)
        {
            Folder = Path.Combine(TestEnvironment.Root, "run-" + Guid.NewGuid().ToString("N"));
            DataDir = Path.Combine(Folder, "data");
            Directory.CreateDirectory(DataDir);
            Directory.CreateDirectory(Path.Combine(Folder, "Documents"));
            var dll = ServerPath();
            var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --cert \"{Path.Combine(Folder, "backend.pem")}\" {serverArgs}")
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            server = Start(start, serverOutput);
            var ready = WaitIn(serverOutput, new Regex(@"\[server\] ready proxy=(\d+) admin=(\d+) cert=(.+)"), TimeSpan.FromSeconds(60), () => server.HasExited)
                ?? throw new InvalidOperationException("The server did not get ready:\n" + ServerOutput);
            proxyPort = int.Parse(ready.Groups[1].Value);
            adminPort = int.Parse(ready.Groups[2].Value);
            certificate = ready.Groups[3].Value.Trim();
        }

        /// <summary>The run's folder; the app's data is in DataDir under it.</summary>
        public string Folder { get; }

        public string DataDir { get; }

        /// <summary>What the launcher printed so far (all launches).</summary>
        public string Output
        {
            get { lock (gate) return output.ToString(); }
        }

        /// <summary>What the server printed so far (emailed codes, "no route" lines).</summary>
        public string ServerOutput
        {
            get { lock (gate) return serverOutput.ToString(); }
        }

        /// <summary>Starts the server, then the app. serverArgs go to the server (e.g. "--data folder" for more seed files).</summary>
        public static AppRun Start(string serverArgs = "", double seconds = 600)
        {
            var run = new AppRun(serverArgs);
            try
            {
                run.Launch(seconds);
            }
            catch
            {
                run.Dispose();
                throw;
            }
            return run;
        }

        /// <summary>A folder holding one more seed file (name, json), for the server's --data, e.g. to change a site's settings.</summary>
        public static string Seed(string name, string json)
        {
            var folder = Path.Combine(TestEnvironment.Root, "seed-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), json);
            return folder;
        }

        /// <summary>Ends the app (its input closed, then killed if it stays) and starts it again on the same data and server.</summary>
        public void Relaunch(double seconds = 600)
        {
            Close();
            Launch(seconds);
        }

        /// <summary>Sends one input line to the launcher; with waitFor, then waits for that text.</summary>
        public string Send(string line, string waitFor = null, TimeSpan? timeout = null)
        {
            lock (gate)
                sent = output.Length;
            launcher.StandardInput.WriteLine(line);
            launcher.StandardInput.Flush();
            return waitFor == null ? null : WaitFor(waitFor, timeout);
        }

        /// <summary>
        /// Waits until the launcher prints a line containing text after the last line waited for (or, as lines of one act
        /// may come in either order, after the last line sent), and returns
        /// that line; fails with the output when the time runs out or the launcher ends first.
        /// </summary>
        public string WaitFor(string text, TimeSpan? timeout = null)
        {
            var match = WaitIn(output, new Regex(Regex.Escape(text) + ".*"), timeout ?? DefaultTimeout, () => launcher.HasExited, fromCursor: true);
            if (match == null)
                throw new TimeoutException($"'{text}' was not shown.\n--- app ---\n{Output}\n--- server ---\n{ServerOutput}");
            return match.Value;
        }

        /// <summary>Sends "show" and returns the page as the launcher prints it (the header and the indented lines under it).</summary>
        public string Show()
        {
            Send("show", "[show] ");
            int start, length;
            lock (gate)
                start = cursor;
            do
            {
                length = Output.Length;
                Thread.Sleep(300);
            }
            while (Output.Length != length);
            var lines = Output.Substring(start).Split('\n').Skip(1).TakeWhile(l => l.StartsWith("  "));
            return string.Join("\n", lines);
        }

        /// <summary>The next code the server emails to the address (one not returned before; waits for it).</summary>
        public string Code(string address, TimeSpan? timeout = null)
        {
            var pattern = new Regex(@"\[email\] " + Regex.Escape(address) + @" code: (\d+)");
            codesTaken.TryGetValue(address, out var taken);
            var end = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            while (DateTime.UtcNow < end)
            {
                var codes = pattern.Matches(ServerOutput);
                if (codes.Count > taken)
                {
                    codesTaken[address] = codes.Count;
                    return codes[codes.Count - 1].Groups[1].Value;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException($"No code was emailed to {address}.\n--- server ---\n{ServerOutput}");
        }

        /// <summary>
        /// Signs in through the app's pages with the code the server emails; returns on the company list, with the
        /// release-notes prompt of a first start answered OK.
        /// </summary>
        public void SignIn(string address)
        {
            Send("tap Sign in with email", "[page] Alvevo.Arclight.Base.UI.Pages.SignInWithEmailPage");
            Send("type Email " + address);
            Send("tap Send verification code");
            Send("type txtVerificationCode " + Code(address));
            Send("tap Sign in", "[page] Alvevo.Arclight.Base.UI.Pages.SuppliersPage");
            WaitFor("[dialog] alert | title: New updates");
            Send("2");
        }

        /// <summary>
        /// Starts the server (serverArgs) and the app, signs in as address with the emailed code and enters the company
        /// named on the company list (its first sync runs).
        /// </summary>
        public static AppRun SignedInto(string company = "Northwind Traders", string address = "manager@alvevo.example", string serverArgs = "")
        {
            var run = Start(serverArgs);
            run.WaitFor("[page] Alvevo.Arclight.Base.UI.Pages.SignInPage");
            run.SignIn(address);
            run.Send("tap " + company, "[page] Alvevo.Arclight.Base.UI.Pages.RootPage");
            return run;
        }

        /// <summary>
        /// On the Stock In tab: Northwind Farms picked as the supplier, then the first rows of the catalog's Dairy
        /// category added at these quantities; returns on the cart.
        /// </summary>
        public void StockInFromNorthwindFarmsDairy(params int[] quantities)
        {
            const string pages = "[page] Alvevo.Arclight.Base.UI.Pages.";
            Send("tap tabIn", "Stock In");
            Send("tap Please select", pages + "DestinationsPage");
            Send("tap Suppliers", "Northwind Farms");
            Send("tap LIST 0", pages + "RootPage");
            Send("tap Products", pages + "Catalogs.ProductSelectionCatalogPage");
            Send("tap Dairy", "Butter 250g");
            for (var row = 0; row < quantities.Length; row++)
            {
                Send("tap btnSelectProduct " + row, "[Popup]");
                Send("type txtQuantity " + quantities[row]);
                Send("tap btnConfirmSelectedProduct", "[dialogs] toast Added");
            }
            Send("back", "title: Catalog");
            Send("back", pages + "RootPage");
        }

        /// <summary>Taps row n of the company list and waits for the company's first page (RootPage).</summary>
        public void EnterCompany(int row)
        {
            Send("tap LIST " + row, "[page] Alvevo.Arclight.Base.UI.Pages.RootPage");
        }

        /// <summary>A collection of the server's state: host is a site's host name or mobile-backend.example.</summary>
        public JArray State(string host, string collection)
        {
            using var client = new HttpClient();
            var body = client.GetStringAsync($"http://127.0.0.1:{adminPort}/_state/{host}/{collection}").GetAwaiter().GetResult();
            return JArray.Parse(body);
        }

        public void Dispose()
        {
            Kill(launcher);
            Kill(server);
        }

        void Launch(double seconds)
        {
            var start = new ProcessStartInfo("dotnet", $"Launcher.dll --seconds {seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var proxy = "http://127.0.0.1:" + proxyPort;
            start.Environment["HOME"] = Folder;
            start.Environment["ALVEVO_DATA_DIR"] = DataDir;
            start.Environment["XDG_DOCUMENTS_DIR"] = Path.Combine(Folder, "Documents");
            start.Environment["HTTPS_PROXY"] = start.Environment["https_proxy"] = proxy;
            start.Environment["HTTP_PROXY"] = start.Environment["http_proxy"] = proxy;
            start.Environment["NO_PROXY"] = start.Environment["no_proxy"] = "localhost,127.0.0.1";
            start.Environment["SSL_CERT_FILE"] = certificate;
            launcher = Start(start, output);
        }

        void Close()
        {
            if (launcher == null)
                return;
            try
            {
                launcher.StandardInput.Close();
            }
            catch (IOException)
            {
                // It has ended already.
            }
            if (launcher.WaitForExit(30_000))
                launcher.WaitForExit();
            Kill(launcher);
        }

        Process Start(ProcessStartInfo start, StringBuilder into)
        {
            var process = new Process { StartInfo = start };
            DataReceivedEventHandler append = (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (gate)
                {
                    into.AppendLine(e.Data);
                    Monitor.PulseAll(gate);
                }
            };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        Match WaitIn(StringBuilder text, Regex pattern, TimeSpan timeout, Func<bool> ended, bool fromCursor = false)
        {
            var end = DateTime.UtcNow + timeout;
            DateTime? grace = null;
            lock (gate)
            {
                while (true)
                {
                    var from = fromCursor ? Math.Min(cursor, sent) : 0;
                    var match = pattern.Match(text.ToString(), from);
                    if (match.Success)
                    {
                        if (fromCursor)
                            cursor = match.Index + match.Length;
                        return match;
                    }
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || grace < DateTime.UtcNow)
                        return null;
                    // Output still in flight when the process ends gets a moment to arrive.
                    if (grace == null && ended())
                        grace = DateTime.UtcNow.AddSeconds(1);
                    Monitor.Wait(gate, TimeSpan.FromMilliseconds(Math.Min(200, left.TotalMilliseconds)));
                }
            }
        }

        static void Kill(Process process)
        {
            if (process == null)
                return;
            try
            {
                if (!process.HasExited)
                    process.Kill(entireProcessTree: true);
                process.WaitForExit(10_000);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception)
            {
                // Never started or already gone.
            }
            process.Dispose();
        }

        /// <summary>stubs/BackendServer's build output for the configuration the tests were built in.</summary>
        static string ServerPath()
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var framework = bin.Name;
            var configuration = bin.Parent.Name;
            for (var dir = bin; dir != null; dir = dir.Parent)
            {
                var dll = Path.Combine(dir.FullName, "stubs", "BackendServer", "bin", configuration, framework, "BackendServer.dll");
                if (File.Exists(dll))
                    return dll;
            }
            throw new FileNotFoundException("stubs/BackendServer is not built; run dotnet build Alvevo.sln.");
        }
    }
}
