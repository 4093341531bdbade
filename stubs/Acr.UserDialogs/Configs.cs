// Stand-in for Acr.UserDialogs: the config and result types the app builds and reads.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Gradient,
        Clear,
        None
    }

    /// <summary>
    /// Only three input types here; Acr.UserDialogs also has others, such as Email, Password and
    /// Phone.
    /// </summary>
    public enum InputType
    {
        Default,
        Number,
        DecimalNumber
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null, string icon = null)
        {
            Text = text;
            Action = action;
            ItemIcon = icon;
        }

        public string Text { get; set; }

        public Action Action { get; set; }

        public string ItemIcon { get; set; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        public ActionSheetOption Cancel { get; set; }

        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public ActionSheetConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action, icon);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action, icon));
            return this;
        }
    }

    public class ToastConfig
    {
        public static TimeSpan DefaultDuration { get; set; } = TimeSpan.FromSeconds(2.5);

        public ToastConfig(string message) => Message = message;

        public string Message { get; set; }

        public TimeSpan Duration { get; set; } = DefaultDuration;

        public Color? MessageTextColor { get; set; }

        /// <summary>A null duration keeps the default.</summary>
        public ToastConfig SetDuration(TimeSpan? duration)
        {
            Duration = duration ?? DefaultDuration;
            return this;
        }

        public ToastConfig SetMessageTextColor(Color color)
        {
            MessageTextColor = color;
            return this;
        }
    }

    public class DatePromptConfig
    {
        public DateTime? SelectedDate { get; set; }

        public DateTime? MinimumDate { get; set; }

        public DateTime? MaximumDate { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }

        public string Value => Text;
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }

        public DateTime SelectedDate { get; }
    }

    public class TimePromptResult
    {
        public TimePromptResult(bool ok, TimeSpan value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }

        public TimeSpan Value { get; }
    }
}
