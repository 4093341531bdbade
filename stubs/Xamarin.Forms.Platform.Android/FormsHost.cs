// Stand-in for the page host and dialogs of Xamarin.Forms.Platform.Android (no Android, no rendering):
// keeps the Forms application's root page and modal stack as the Android platform would, sends
// Appearing / Disappearing to the pages that come into and leave view, tells listeners (the launcher,
// tests) which page is shown, and hands page dialogs (DisplayAlert / DisplayActionSheet /
// DisplayPromptAsync) to an answerer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsHost
    {
        private static readonly object Gate = new object();
        private static readonly object DialogSubscriber = new object();
        private static readonly List<Page> Modals = new List<Page>();
        private static readonly StandInNavigation Navigation = new StandInNavigation();
        private static List<Page> _shown = new List<Page>();
        private static Xamarin.Forms.Application _application;
        private static bool _dialogsSubscribed;

        /// <summary>Runs work "on the main thread"; default: at once on the caller's thread.</summary>
        public static Action<Action> MainThreadRunner { get; set; } = action => action();

        /// <summary>Answers page dialogs; unset: every dialog is cancelled at once.</summary>
        public static Action<DialogRequest> DialogAnswerer { get; set; }

        /// <summary>The innermost page now shown changed (or its binding context did).</summary>
        public static event Action<Page> PageShown;

        /// <summary>A dialog was opened (before it is handed to the answerer).</summary>
        public static event Action<DialogRequest> DialogShown;

        /// <summary>A dialog got its answer (before the page's await resumes).</summary>
        public static event Action<DialogRequest> DialogAnswered;

        internal static void OnDialogAnswered(DialogRequest request) => DialogAnswered?.Invoke(request);

        public static global::Android.App.Activity CurrentActivity { get; internal set; }

        public static Xamarin.Forms.Application Application => _application;

        /// <summary>The innermost page shown: inside the top modal page or the main page, the current page of each container.</summary>
        public static Page CurrentPage
        {
            get { lock (Gate) return _shown.LastOrDefault(); }
        }

        /// <summary>Pages shown, outermost (root or top modal) first.</summary>
        public static IReadOnlyList<Page> ShownPages
        {
            get { lock (Gate) return _shown.ToList(); }
        }

        public static IReadOnlyList<Page> ModalStack
        {
            get { lock (Gate) return Modals.ToList(); }
        }

        public static void RunOnMainThread(Action action) => (MainThreadRunner ?? (a => a()))(action);

        /// <summary>Makes the application current and shows its MainPage (FormsAppCompatActivity.LoadApplication).</summary>
        public static void Show(Xamarin.Forms.Application application)
        {
            lock (Gate)
            {
                if (_application != null && _application != application)
                {
                    _application.PropertyChanged -= OnApplicationPropertyChanged;
                    _application.ModalPushed -= OnModalChanged;
                    _application.ModalPopped -= OnModalChanged;
                }
                Xamarin.Forms.Application.Current = application;
                if (_application != application)
                {
                    application.PropertyChanged += OnApplicationPropertyChanged;
                    application.ModalPushed += OnModalChanged;
                    application.ModalPopped += OnModalChanged;
                }
                _application = application;
                Modals.Clear();
                application.NavigationProxy.Inner = Navigation;
            }
            Refresh();
        }

        /// <summary>The hardware back button: the top modal or the shown page handles it first.</summary>
        public static bool SendBackButtonPressed()
        {
            Page top;
            lock (Gate)
                top = Modals.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed())
                    Navigation.PopModalAsync(false);
                return true;
            }
            return _application?.MainPage?.SendBackButtonPressed() ?? false;
        }

        private static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
            {
                lock (Gate)
                    Modals.Clear();
                Refresh();
            }
        }

        private static void OnModalChanged(object sender, EventArgs e) => Refresh();

        private static void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentPage":
                case "Detail":
                    Refresh();
                    break;
                case "BindingContext":
                    Page page;
                    lock (Gate)
                        page = _shown.LastOrDefault();
                    if (sender == page)
                        PageShown?.Invoke(page);
                    break;
            }
        }

        /// <summary>Works out the pages shown; pages leaving view disappear, pages coming into view appear.</summary>
        internal static void Refresh()
        {
            List<Page> previous, current;
            lock (Gate)
            {
                var chain = new List<Page>();
                var page = Modals.LastOrDefault() ?? _application?.MainPage;
                while (page != null && !chain.Contains(page))
                {
                    chain.Add(page);
                    page = Inner(page);
                }
                previous = _shown;
                if (previous.SequenceEqual(chain))
                    return;
                current = chain;
                _shown = chain;
                foreach (var old in previous.Except(current))
                    old.PropertyChanged -= OnPagePropertyChanged;
                foreach (var added in current.Except(previous))
                    added.PropertyChanged += OnPagePropertyChanged;
            }

            // A page with a platform sends its pending dialogs; here every page in view has one.
            foreach (var added in current.Except(previous))
                EnablePlatform(added);
            foreach (var old in previous.Except(current).Reverse())
                old.SendDisappearing();
            foreach (var added in current.Except(previous))
                added.SendAppearing();

            var shown = current.LastOrDefault();
            if (shown != null && shown != previous.LastOrDefault())
                PageShown?.Invoke(shown);
        }

        private static void EnablePlatform(Page page)
        {
            if (page == null || page.IsPlatformEnabled)
                return;
            page.IsPlatformEnabled = true;
            switch (page)
            {
                case NavigationPage navigation:
                    foreach (var child in navigation.Navigation.NavigationStack)
                        EnablePlatform(child);
                    break;
                case FlyoutPage flyout:
                    EnablePlatform(flyout.Flyout);
                    EnablePlatform(flyout.Detail);
                    break;
                case MultiPage<Page> multi:
                    foreach (var child in multi.Children)
                        EnablePlatform(child);
                    break;
            }
        }

        private static Page Inner(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout: return flyout.Detail;
                case IPageContainer<Page> container: return container.CurrentPage;
                default: return null;
            }
        }

        internal static void SubscribeDialogs()
        {
            lock (Gate)
            {
                if (_dialogsSubscribed)
                    return;
                _dialogsSubscribed = true;
            }
            MessagingCenter.Subscribe<Page, AlertArguments>(DialogSubscriber, Page.AlertSignalName,
                (page, args) => Open(new DialogRequest(page, args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(DialogSubscriber, Page.ActionSheetSignalName,
                (page, args) => Open(new DialogRequest(page, args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(DialogSubscriber, Page.PromptSignalName,
                (page, args) => Open(new DialogRequest(page, args)));
        }

        private static void Open(DialogRequest request)
        {
            DialogShown?.Invoke(request);
            var answerer = DialogAnswerer;
            if (answerer == null)
                request.Cancel();
            else
                answerer(request);
        }

        /// <summary>The platform's navigation: modal pages only, as on Android (page stacks need a NavigationPage).</summary>
        private sealed class StandInNavigation : INavigation
        {
            public IReadOnlyList<Page> ModalStack => FormsHost.ModalStack;

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");

            public Task<Page> PopAsync() => PopAsync(true);

            public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");

            public Task PopToRootAsync() => PopToRootAsync(true);

            public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");

            public Task PushAsync(Page page) => PushAsync(page, true);

            public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                Page page;
                lock (Gate)
                {
                    page = Modals.LastOrDefault();
                    if (page == null)
                        return Task.FromResult<Page>(null);
                    Modals.RemoveAt(Modals.Count - 1);
                }
                Refresh();
                return Task.FromResult(page);
            }

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            /// <summary>
            /// The animated flag is ignored because nothing is drawn, while on Android a modal page
            /// pushed with animated true is shown with a transition.
            /// </summary>
            public Task PushModalAsync(Page page, bool animated)
            {
                lock (Gate)
                    Modals.Add(page);
                Refresh();
                return Task.CompletedTask;
            }
        }
    }

    public enum DialogKind
    {
        Alert,
        ActionSheet,
        Prompt,
    }

    /// <summary>
    /// A page dialog waiting for its answer. Answer with a choice's number (1 = first of Choices) or
    /// text, or (prompt) the text typed; an empty answer or Cancel() is the dialog's cancel.
    /// </summary>
    public sealed class DialogRequest
    {
        private readonly Action<string> _complete;
        private readonly TaskCompletionSource<string> _answered = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal DialogRequest(Page page, AlertArguments args)
        {
            Kind = DialogKind.Alert;
            Page = page;
            Title = args.Title;
            Message = args.Message;
            Accept = args.Accept;
            CancelText = args.Cancel;
            Choices = new[] { args.Accept, args.Cancel }.Where(c => c != null).ToList();
            _complete = answer => args.SetResult(answer != null && answer == args.Accept);
        }

        internal DialogRequest(Page page, ActionSheetArguments args)
        {
            Kind = DialogKind.ActionSheet;
            Page = page;
            Title = args.Title;
            CancelText = args.Cancel;
            Destruction = args.Destruction;
            Buttons = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            Choices = new[] { args.Destruction }.Concat(Buttons).Concat(new[] { args.Cancel }).Where(c => c != null).ToList();
            _complete = answer => args.SetResult(answer);
        }

        internal DialogRequest(Page page, PromptArguments args)
        {
            Kind = DialogKind.Prompt;
            Page = page;
            Title = args.Title;
            Message = args.Message;
            Accept = args.Accept;
            CancelText = args.Cancel;
            Placeholder = args.Placeholder;
            InitialValue = args.InitialValue;
            Choices = new List<string>();
            _complete = answer => args.SetResult(answer);
        }

        public DialogKind Kind { get; }

        /// <summary>The page that opened the dialog.</summary>
        public Page Page { get; }

        public string Title { get; }

        public string Message { get; }

        public string Accept { get; }

        public string CancelText { get; }

        public string Destruction { get; }

        public IReadOnlyList<string> Buttons { get; } = new List<string>();

        /// <summary>What can be pressed, in order (alert: accept, cancel; action sheet: destruction, buttons, cancel). Empty for a prompt.</summary>
        public IReadOnlyList<string> Choices { get; }

        public string Placeholder { get; }

        public string InitialValue { get; }

        public bool IsAnswered => _answered.Task.IsCompleted;

        /// <summary>Completes with the chosen text (button or typed), null when cancelled.</summary>
        public Task<string> Answered => _answered.Task;

        /// <summary>Answers from a line of input; false (nothing answered) when it names no choice.</summary>
        public bool Answer(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                Cancel();
                return true;
            }
            var text = input.Trim();
            if (Kind == DialogKind.Prompt)
            {
                Complete(input.TrimEnd('\r', '\n'), true);
                return true;
            }
            var choice = int.TryParse(text, out var number) && number >= 1 && number <= Choices.Count
                ? Choices[number - 1]
                : Choices.FirstOrDefault(c => string.Equals(c, text, StringComparison.OrdinalIgnoreCase));
            if (choice == null)
                return false;
            if (choice == CancelText && Kind == DialogKind.Alert)
                Cancel();
            else
                Complete(choice, choice != CancelText);
            return true;
        }

        /// <summary>The dialog's cancel: alert false, action sheet its cancel text, prompt null.</summary>
        public void Cancel() => Complete(Kind == DialogKind.ActionSheet ? CancelText : null, false);

        private void Complete(string answer, bool accepted)
        {
            if (!_answered.TrySetResult(accepted || Kind == DialogKind.ActionSheet ? answer : null))
                return;
            FormsHost.OnDialogAnswered(this);
            _complete(answer);
        }

        public override string ToString()
        {
            var parts = new List<string> { Kind.ToString().ToLowerInvariant() };
            if (!string.IsNullOrEmpty(Title)) parts.Add("title: " + Title);
            if (!string.IsNullOrEmpty(Message)) parts.Add("message: " + Message);
            if (Kind == DialogKind.Prompt)
            {
                if (!string.IsNullOrEmpty(Placeholder)) parts.Add("placeholder: " + Placeholder);
                if (!string.IsNullOrEmpty(InitialValue)) parts.Add("initial: " + InitialValue);
                parts.Add($"type the text ({Accept ?? "OK"}), empty line = {CancelText ?? "Cancel"}");
            }
            else
            {
                parts.Add("choices: " + string.Join("  ", Choices.Select((c, i) => $"[{i + 1}] {c}")));
            }
            return string.Join(" | ", parts);
        }
    }
}
