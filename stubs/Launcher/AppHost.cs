// Stand-in for the Android activity manager (no Android here): creates the app's activities, runs their
// lifecycle in Android's order on one host thread, keeps the back stack, and reports what the app shows
// (activities, pages, dialogs, notifications, toasts, intents for other apps).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;

namespace AndroidLauncher
{
    public sealed class AppHostOptions
    {
        /// <summary>Where the host prints what is shown; default standard output.</summary>
        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>Answers dialogs itself; unset: dialogs wait in PendingDialogs for Answer(...).</summary>
        public Action<DialogRequest> DialogAnswerer { get; set; }

        /// <summary>Answer every dialog with its cancel at once.</summary>
        public bool CancelDialogs { get; set; }

        /// <summary>The app's Android Resources folder (values/*.xml); unset: looked for beside the app assembly and in its parent folders.</summary>
        public string ResourcesFolder { get; set; }

        /// <summary>Extras put on the launching intent (e.g. a push payload).</summary>
        public Android.OS.Bundle LaunchExtras { get; set; }
    }

    public sealed class AppHost : IDisposable
    {
        private enum State { Created, Started, Resumed, Paused, Stopped }

        private readonly AppHostOptions _options;
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly List<Activity> _stack = new List<Activity>();
        private readonly Dictionary<Activity, State> _states = new Dictionary<Activity, State>();
        private readonly List<DialogRequest> _pending = new List<DialogRequest>();
        private readonly List<string> _lines = new List<string>();
        private readonly object _gate = new object();
        private Thread _thread;
        private volatile bool _busy;
        private volatile bool _stopped;
        private long _lastChangeTicks = DateTime.UtcNow.Ticks;

        public AppHost(Assembly appAssembly, AppHostOptions options = null)
        {
            AppAssembly = appAssembly ?? throw new ArgumentNullException(nameof(appAssembly));
            _options = options ?? new AppHostOptions();
            CancelDialogs = _options.CancelDialogs;
            LauncherActivityType = FindLauncherActivity(appAssembly);
        }

        public static AppHost Current { get; private set; }

        public Assembly AppAssembly { get; }

        /// <summary>The activity marked [Activity(MainLauncher = true)].</summary>
        public Type LauncherActivityType { get; }

        /// <summary>An exception that no handler of the app took: the app has crashed and the host stopped.</summary>
        public Exception Crash { get; private set; }

        /// <summary>True once the last activity finished, the app crashed, or Stop() was called.</summary>
        public bool Finished { get; private set; }

        /// <summary>Answer every pending and later dialog with its cancel.</summary>
        public bool CancelDialogs { get; set; }

        public IReadOnlyList<Activity> Activities
        {
            get { lock (_gate) return _stack.ToList(); }
        }

        public Activity CurrentActivity
        {
            get { lock (_gate) return _stack.LastOrDefault(); }
        }

        public Page CurrentPage => FormsHost.CurrentPage;

        public IReadOnlyList<DialogRequest> PendingDialogs
        {
            get { lock (_gate) return _pending.Where(d => !d.IsAnswered).ToList(); }
        }

        /// <summary>Everything printed so far.</summary>
        public IReadOnlyList<string> Lines
        {
            get { lock (_gate) return _lines.ToList(); }
        }

        public event Action<string> Printed;

        /// <summary>When the host last printed something.</summary>
        public DateTime LastChangeUtc => new DateTime(Interlocked.Read(ref _lastChangeTicks), DateTimeKind.Utc);

        /// <summary>No work is queued or running.</summary>
        public bool IsIdle => !_busy && _work.Count == 0;

        /// <summary>Sets the hooks and starts the launcher activity on the host thread.</summary>
        public AppHost Start()
        {
            if (Current != null && Current != this && !Current.Finished)
                throw new InvalidOperationException("Another AppHost is running; stop it first.");
            Current = this;

            AndroidHost.ActivityStarter = (from, intent) => Post(() => Launch(intent));
            AndroidHost.ActivityFinished = activity => Post(() => FinishActivity(activity));
            AndroidHost.ToastShown += OnToast;
            AndroidHost.NotificationPosted += OnNotification;
            FormsHost.PageShown += OnPageShown;
            FormsHost.DialogAnswerer = OnDialog;
            FormsHost.DialogAnswered += OnDialogAnswered;

            _thread = new Thread(Loop) { Name = "android-main", IsBackground = true };
            _thread.Start();

            var resources = _options.ResourcesFolder ?? FindResources(AppAssembly);
            if (resources != null)
                AndroidHost.LoadResources(AppAssembly, resources);
            Post(CreateApplication);
            var launch = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            launch.SetClass(AndroidHost.Application, LauncherActivityType);
            launch.PutExtras(_options.LaunchExtras);
            Post(() => Launch(launch));
            return this;
        }

        /// <summary>Starts an activity as if another app or the system sent this intent.</summary>
        public void StartActivity(Intent intent) => Post(() => Launch(intent));

        /// <summary>
        /// Delivers a pushed message as Google Play services would: creates the app's
        /// FirebaseMessagingService and calls OnMessageReceived on the host thread.
        /// </summary>
        public void DeliverPush(IDictionary<string, string> data, string title = null, string body = null)
        {
            var serviceType = AppAssembly.GetTypes().FirstOrDefault(t =>
                    typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract)
                ?? throw new InvalidOperationException(AppAssembly.GetName().Name + " has no FirebaseMessagingService.");
            var notification = title == null && body == null ? null : new Firebase.Messaging.RemoteMessage.Notification(title, body);
            Post(() =>
            {
                var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(serviceType);
                service.OnCreate();
                service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data, notification));
            });
        }

        /// <summary>Taps a posted notification: its content intent is sent (e.g. starts the main activity with the push extras).</summary>
        public void TapNotification(Notification notification) => Post(() => notification.ContentIntent?.Send());

        /// <summary>Presses the back button on the top activity.</summary>
        public void Back() => Post(() => CurrentActivity?.OnBackPressed());

        /// <summary>Runs work on the host thread, between lifecycle steps.</summary>
        public void Post(Action action)
        {
            try
            {
                _work.Add(action);
            }
            catch (InvalidOperationException)
            {
                // The host has ended.
            }
        }

        /// <summary>Answers the oldest pending dialog from a line of input; false when none waits or the line names no choice.</summary>
        public bool Answer(string line)
        {
            DialogRequest dialog;
            lock (_gate)
                dialog = _pending.FirstOrDefault(d => !d.IsAnswered);
            if (dialog == null)
                return false;
            if (!dialog.Answer(line))
            {
                Print($"[dialog] no choice '{line}'; answer with a number, a choice, or an empty line for cancel");
                return false;
            }
            lock (_gate)
                _pending.Remove(dialog);
            return true;
        }

        /// <summary>Cancels every pending dialog.</summary>
        public void CancelPendingDialogs()
        {
            while (PendingDialogs.Count > 0)
            {
                DialogRequest dialog;
                lock (_gate)
                    dialog = _pending.FirstOrDefault(d => !d.IsAnswered);
                if (dialog == null)
                    break;
                dialog.Cancel();
                lock (_gate)
                    _pending.Remove(dialog);
            }
        }

        public DialogRequest WaitForDialog(TimeSpan timeout) =>
            WaitFor(() => PendingDialogs.FirstOrDefault(), timeout);

        public Page WaitForPage(Func<Page, bool> predicate, TimeSpan timeout) =>
            WaitFor(() => FormsHost.CurrentPage is Page page && predicate(page) ? page : null, timeout);

        /// <summary>Waits until nothing has been printed and no work has run for the quiet time.</summary>
        public bool WaitForQuiet(TimeSpan quiet, TimeSpan timeout) =>
            WaitFor(() => IsIdle && DateTime.UtcNow - LastChangeUtc >= quiet ? (object)true : null, timeout) != null;

        private T WaitFor<T>(Func<T> probe, TimeSpan timeout) where T : class
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                var value = probe();
                if (value != null || Finished || DateTime.UtcNow >= end)
                    return value;
                Thread.Sleep(20);
            }
        }

        /// <summary>The user leaves the app: the top activity pauses and stops; the host ends.</summary>
        public void Stop()
        {
            if (_stopped)
                return;
            _stopped = true;
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                var top = CurrentActivity;
                if (top != null)
                    MoveTo(top, State.Stopped);
                done.Set();
            });
            if (_thread != null && _thread != Thread.CurrentThread && !Finished)
                done.Wait(TimeSpan.FromSeconds(10));
            End();
        }

        public void Dispose() => Stop();

        private void End()
        {
            Finished = true;
            _work.CompleteAdding();
            AndroidHost.ToastShown -= OnToast;
            AndroidHost.NotificationPosted -= OnNotification;
            FormsHost.PageShown -= OnPageShown;
            FormsHost.DialogAnswered -= OnDialogAnswered;
            if (FormsHost.DialogAnswerer == OnDialog)
                FormsHost.DialogAnswerer = null;
        }

        private void Loop()
        {
            // As Android's main looper: awaits on the UI thread resume on it.
            SynchronizationContext.SetSynchronizationContext(new HostSynchronizationContext(this));
            foreach (var action in _work.GetConsumingEnumerable())
            {
                _busy = true;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Print("[crash] " + ex);
                    if (!AndroidEnvironment.RaiseUnhandled(ex))
                    {
                        Crash = ex;
                        End();
                    }
                }
                finally
                {
                    _busy = false;
                    Touch();
                }
            }
        }

        /// <summary>The UI thread's SynchronizationContext: work posted to it joins the host thread's queue.</summary>
        private sealed class HostSynchronizationContext : SynchronizationContext
        {
            private readonly AppHost _host;

            public HostSynchronizationContext(AppHost host) => _host = host;

            public override void Post(SendOrPostCallback d, object state) => _host.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == _host._thread)
                {
                    d(state);
                    return;
                }
                var done = new ManualResetEventSlim();
                Exception error = null;
                _host.Post(() =>
                {
                    try { d(state); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                });
                while (!done.Wait(100) && !_host.Finished)
                {
                }
                if (error != null)
                    throw error;
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private void CreateApplication()
        {
            var applicationType = AppAssembly.GetTypes().FirstOrDefault(t =>
                typeof(Application).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ApplicationAttribute>() != null);
            // When no [Application] subclass is found, no Application object is created or set,
            // unlike Android, which always creates a base Application for the process.
            if (applicationType == null)
                return;
            var ctor = applicationType.GetConstructor(new[] { typeof(IntPtr), typeof(JniHandleOwnership) });
            var application = ctor != null
                ? (Application)ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
                : (Application)Activator.CreateInstance(applicationType);
            AndroidHost.Application = application;
            Print("[application] " + applicationType.FullName);
            application.OnCreate();
        }

        private void Launch(Intent intent)
        {
            var type = intent?.Component?.ComponentType;
            // An intent with no activity component is only printed here, unlike Android, which
            // resolves an implicit intent to a matching app and throws ActivityNotFoundException
            // when none matches.
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                Print("[intent] " + intent);
                return;
            }

            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var flags = intent.Flags;
            // Only SingleTop is honoured: SingleTask and SingleInstance start a new instance here,
            // unlike Android, which brings an existing instance forward with the new intent and
            // finishes the activities above it.
            var singleTop = flags.HasFlag(ActivityFlags.SingleTop) || attribute?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop;

            if (flags.HasFlag(ActivityFlags.ClearTask) && flags.HasFlag(ActivityFlags.NewTask))
                foreach (var old in Activities.Reverse())
                    Destroy(old);

            // The matching activity itself stays, so without single-top a second instance is
            // created above it, unlike Android, which finishes that instance and creates a fresh
            // one in its place.
            if (flags.HasFlag(ActivityFlags.ClearTop))
            {
                var existing = Activities.LastOrDefault(a => a.GetType() == type);
                if (existing != null)
                    foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                        Destroy(above);
            }

            var top = CurrentActivity;
            if (singleTop && top != null && top.GetType() == type && !top.IsFinishing)
            {
                Print("[activity] new intent: " + type.FullName);
                top.PerformNewIntent(intent);
                return;
            }

            if (top != null)
                MoveTo(top, State.Paused);

            var activity = (Activity)Activator.CreateInstance(type);
            lock (_gate)
                _stack.Add(activity);
            Print("[activity] start: " + type.FullName);
            activity.PerformCreate(intent, null);
            _states[activity] = State.Created;
            MoveTo(activity, State.Resumed);

            if (top != null && _states.ContainsKey(top))
            {
                MoveTo(top, State.Stopped);
                var noHistory = top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;
                if (noHistory)
                    Destroy(top);
            }
        }

        private void FinishActivity(Activity activity)
        {
            if (!Activities.Contains(activity))
                return;
            var wasTop = activity == CurrentActivity;
            Destroy(activity);
            var top = CurrentActivity;
            if (top == null)
            {
                Print("[activity] none left: the app has ended");
                Finished = true;
                return;
            }
            if (wasTop)
                MoveTo(top, State.Resumed);
        }

        private void Destroy(Activity activity)
        {
            MoveTo(activity, State.Stopped);
            activity.PerformDestroy();
            lock (_gate)
                _stack.Remove(activity);
            _states.Remove(activity);
            Print("[activity] destroyed: " + activity.GetType().FullName);
        }

        /// <summary>Walks an activity through Android's lifecycle states up to the target.</summary>
        private void MoveTo(Activity activity, State target)
        {
            if (!_states.TryGetValue(activity, out var state))
                return;
            while (state != target)
            {
                switch (state)
                {
                    case State.Created:
                        activity.PerformStart();
                        state = State.Started;
                        break;
                    case State.Started:
                        if (target == State.Stopped || target == State.Paused)
                        {
                            activity.PerformStop();
                            state = State.Stopped;
                        }
                        else
                        {
                            activity.PerformResume();
                            state = State.Resumed;
                        }
                        break;
                    case State.Resumed:
                        activity.PerformPause();
                        state = State.Paused;
                        break;
                    case State.Paused:
                        if (target == State.Resumed)
                        {
                            activity.PerformResume();
                            state = State.Resumed;
                        }
                        else
                        {
                            activity.PerformStop();
                            state = State.Stopped;
                        }
                        break;
                    case State.Stopped:
                        if (target == State.Paused)
                            return;
                        activity.PerformRestart();
                        activity.PerformStart();
                        state = State.Started;
                        break;
                }
                _states[activity] = state;
            }
        }

        private void OnPageShown(Page page)
        {
            var containers = FormsHost.ShownPages.TakeWhile(p => p != page).Select(p => p.GetType().Name).ToList();
            Print($"[page] {page.GetType().FullName} | title: {page.Title ?? ""} | view model: {page.BindingContext?.GetType().FullName ?? "(none)"}"
                + (containers.Count > 0 ? " | in: " + string.Join(" > ", containers) : ""));
        }

        private void OnDialog(DialogRequest dialog)
        {
            Print("[dialog] " + dialog);
            if (_options.DialogAnswerer != null)
            {
                _options.DialogAnswerer(dialog);
                return;
            }
            if (CancelDialogs)
            {
                dialog.Cancel();
                return;
            }
            lock (_gate)
                _pending.Add(dialog);
        }

        private void OnDialogAnswered(DialogRequest dialog) =>
            Print("[dialog] answered: " + (dialog.Answered.Result ?? "(cancel)"));

        private void OnToast(string text) => Print("[toast] " + text);

        private void OnNotification(Notification notification) =>
            Print($"[notification] #{notification.Id} {notification.ContentTitle} | {notification.BigText ?? notification.ContentText}");

        /// <summary>Prints a line of what is shown (and keeps it in Lines).</summary>
        public void Print(string line)
        {
            lock (_gate)
            {
                _lines.Add(line);
                try { _options.Output?.WriteLine(line); _options.Output?.Flush(); } catch (ObjectDisposedException) { }
            }
            Touch();
            Printed?.Invoke(line);
        }

        private void Touch() => Interlocked.Exchange(ref _lastChangeTicks, DateTime.UtcNow.Ticks);

        private static string FindResources(Assembly appAssembly)
        {
            var folder = string.IsNullOrEmpty(appAssembly.Location) ? null : Path.GetDirectoryName(appAssembly.Location);
            for (var depth = 0; folder != null && depth < 5; depth++, folder = Path.GetDirectoryName(folder))
                if (Directory.Exists(Path.Combine(folder, "Resources", "values")))
                    return Path.Combine(folder, "Resources");
            return null;
        }

        /// <summary>The activity Android would start from the home screen.</summary>
        public static Type FindLauncherActivity(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException($"{assembly.GetName().Name} has no activity marked [Activity(MainLauncher = true)].");
        }
    }
}
