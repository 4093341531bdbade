// Stand-in for Acr.UserDialogs: IUserDialogs and UserDialogs.Instance. Dialogs that wait for an answer
// are put to the current Xamarin.Forms page (DisplayAlert / DisplayActionSheet / DisplayPromptAsync), so
// whoever hosts Forms answers them as a person would; loading and toasts keep their state here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancel = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config);
        Task<TimePromptResult> TimePromptAsync(string title = null, TimeSpan? selectedTime = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IDisposable Toast(ToastConfig cfg);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new FormsUserDialogs();

        /// <summary>The Android head hands over its activity; pages come from Xamarin.Forms here, so it is not kept.</summary>
        public static void Init(object activity)
        {
        }

        public static void Init(Func<object> topActivityFactory)
        {
        }
    }

    /// <summary>
    /// The stand-in's dialogs. IsLoading / LoadingTitle, CurrentToast and Toasts show what the user
    /// would see; with no Forms page to ask, alerts pass, confirms and prompts answer cancel.
    /// </summary>
    public class FormsUserDialogs : IUserDialogs
    {
        const string DefaultOk = "OK";
        const string DefaultCancel = "Cancel";

        readonly object gate = new object();
        readonly List<ToastConfig> toasts = new List<ToastConfig>();

        public bool IsLoading { get; private set; }

        public string LoadingTitle { get; private set; }

        public MaskType? LoadingMaskType { get; private set; }

        /// <summary>The toast on screen, until its duration runs out or it is disposed.</summary>
        public ToastConfig CurrentToast { get; private set; }

        public IReadOnlyList<ToastConfig> Toasts
        {
            get { lock (gate) return toasts.ToArray(); }
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            _ = AlertAsync(message, title, okText);
            // Disposing what this returns does nothing, and the page's alert stays open. In
            // Acr.UserDialogs, disposing the returned object dismisses the dialog.
            return new Disposer(null);
        }

        public async Task AlertAsync(string message, string title = null, string okText = null)
        {
            var page = CurrentPage();
            if (page == null)
            {
                Log($"alert (no page) {title}: {message}");
                return;
            }
            await page.DisplayAlert(title ?? string.Empty, message, okText ?? DefaultOk);
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancel = null)
        {
            var page = CurrentPage();
            if (page == null)
            {
                Log($"confirm (no page, answered cancel) {title}: {message}");
                return false;
            }
            return await page.DisplayAlert(title ?? string.Empty, message, okText ?? DefaultOk, cancel ?? DefaultCancel);
        }

        /// <summary>Shows the options as an action sheet and runs the chosen option's action.</summary>
        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            _ = RunActionSheetAsync(config);
            // Here too the returned object does nothing on dispose, whereas in Acr.UserDialogs
            // disposing it closes the sheet.
            return new Disposer(null);
        }

        async Task RunActionSheetAsync(ActionSheetConfig config)
        {
            var cancelText = config.Cancel?.Text;
            var choice = await ActionSheetAsync(config.Title, cancelText, null, null, config.Options.Select(o => o.Text).ToArray());
            var option = config.Options.FirstOrDefault(o => o.Text == choice);
            if (option != null)
                option.Action?.Invoke();
            else
                config.Cancel?.Action?.Invoke();
        }

        /// <summary>A sheet dismissed without a choice answers the cancel text.</summary>
        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var page = CurrentPage();
            if (page == null)
            {
                Log($"action sheet (no page, answered cancel) {title}");
                return cancel;
            }
            var answer = await page.DisplayActionSheet(title, cancel, destructive, buttons ?? new string[0]);
            // The token is checked only after the page has answered. Cancelling therefore throws
            // at that point but never closes a sheet that is still open, unlike Acr.UserDialogs,
            // which dismisses the sheet when the token is cancelled.
            cancelToken?.ThrowIfCancellationRequested();
            return answer ?? cancel;
        }

        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default)
        {
            // Number and DecimalNumber both get Keyboard.Numeric here, while Acr.UserDialogs gives
            // decimal numbers an input type of their own.
            var answer = await AskAsync(title ?? string.Empty, message, okText, cancelText, placeholder,
                inputType == InputType.Default ? Keyboard.Default : Keyboard.Numeric, string.Empty);
            return new PromptResult(answer != null, answer ?? string.Empty);
        }

        /// <summary>
        /// Asked as text (yyyy-MM-dd); the answer is kept within the minimum and maximum as a date
        /// picker would. Cancel or an unreadable answer gives Ok false with the date that was offered.
        /// </summary>
        public async Task<DatePromptResult> DatePromptAsync(DatePromptConfig config)
        {
            var offered = (config.SelectedDate ?? DateTime.Today).Date;
            var answer = await AskAsync("Date", "Enter a date (yyyy-MM-dd)", null, null, "yyyy-MM-dd", Keyboard.Default,
                offered.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            if (answer == null || !DateTime.TryParse(answer.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return new DatePromptResult(false, offered);
            date = date.Date;
            if (config.MinimumDate.HasValue && date < config.MinimumDate.Value.Date)
                date = config.MinimumDate.Value.Date;
            if (config.MaximumDate.HasValue && date > config.MaximumDate.Value.Date)
                date = config.MaximumDate.Value.Date;
            return new DatePromptResult(true, date);
        }

        /// <summary>Asked as text (HH:mm); cancel or an unreadable answer gives Ok false with the time offered.</summary>
        public async Task<TimePromptResult> TimePromptAsync(string title = null, TimeSpan? selectedTime = null)
        {
            var offered = selectedTime ?? DateTime.Now.TimeOfDay;
            offered = new TimeSpan(offered.Hours, offered.Minutes, 0);
            var answer = await AskAsync(title ?? "Time", "Enter a time (HH:mm)", null, null, "HH:mm", Keyboard.Default,
                offered.ToString(@"hh\:mm", CultureInfo.InvariantCulture));
            if (answer == null || !TimeSpan.TryParseExact(answer.Trim(), new[] { @"h\:mm", @"hh\:mm" }, CultureInfo.InvariantCulture, out var time))
                return new TimePromptResult(false, offered);
            return new TimePromptResult(true, time);
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            LoadingTitle = title;
            LoadingMaskType = maskType;
            IsLoading = true;
        }

        public void HideLoading()
        {
            IsLoading = false;
            LoadingTitle = null;
            LoadingMaskType = null;
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
            => Toast(new ToastConfig(title).SetDuration(dismissTimer));

        public IDisposable Toast(ToastConfig cfg)
        {
            lock (gate)
            {
                toasts.Add(cfg);
                CurrentToast = cfg;
            }
            Log("toast " + cfg.Message);
            Action hide = () =>
            {
                lock (gate)
                {
                    if (CurrentToast == cfg)
                        CurrentToast = null;
                }
            };
            Task.Delay(cfg.Duration).ContinueWith(_ => hide());
            return new Disposer(hide);
        }

        /// <summary>Null when cancelled or when there is no page to ask.</summary>
        static async Task<string> AskAsync(string title, string message, string okText, string cancelText, string placeholder, Keyboard keyboard, string initialValue)
        {
            var page = CurrentPage();
            if (page == null)
            {
                Log($"prompt (no page, answered cancel) {title}: {message}");
                return null;
            }
            return await page.DisplayPromptAsync(title, message, okText ?? DefaultOk, cancelText ?? DefaultCancel,
                placeholder, -1, keyboard, initialValue ?? string.Empty);
        }

        /// <summary>The page on top: the main page's modal top, then down through navigation, tabs and flyout detail.</summary>
        static Page CurrentPage()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return null;
            var modal = page.Navigation?.ModalStack;
            if (modal != null && modal.Count > 0)
                page = modal[modal.Count - 1];
            while (true)
            {
                Page inner = null;
                switch (page)
                {
                    case Shell shell:
                        inner = shell.CurrentPage;
                        break;
                    case NavigationPage navigation:
                        inner = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        inner = flyout.Detail;
                        break;
                    case TabbedPage tabbed:
                        inner = tabbed.CurrentPage;
                        break;
                    case CarouselPage carousel:
                        inner = carousel.CurrentPage;
                        break;
                }
                if (inner == null || inner == page)
                    return page;
                page = inner;
            }
        }

        static void Log(string text) => Console.WriteLine("[dialogs] " + text);

        sealed class Disposer : IDisposable
        {
            Action onDispose;

            public Disposer(Action onDispose) => this.onDispose = onDispose;

            public void Dispose()
            {
                Interlocked.Exchange(ref onDispose, null)?.Invoke();
            }
        }
    }
}
