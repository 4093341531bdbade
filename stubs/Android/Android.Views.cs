// Stand-in for Android.Views, Android.Widget and Android.Text of Mono.Android (no Android here, nothing is drawn):
// the view and widget members the app's linker hints and activities touch.
using System;
using Android.Content;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0x0,
        StateUnchanged = 0x1,
        StateHidden = 0x2,
        StateAlwaysHidden = 0x3,
        StateVisible = 0x4,
        StateAlwaysVisible = 0x5,
        AdjustUnspecified = 0x0,
        AdjustResize = 0x10,
        AdjustPan = 0x20,
        AdjustNothing = 0x30,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        Secure = 0x2000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    /// <summary>The activity's window; the stand-in keeps the flags and colours set on it.</summary>
    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public int StatusBarColor { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
        Multiple = 2,
    }

    public enum Keycode
    {
        Unknown = 0, Back = 4,
        Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        A = 29, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Comma = 55, Period = 56, ShiftLeft = 59, ShiftRight = 60, Tab = 61, Space = 62, Enter = 66, Del = 67,
        Minus = 69, Slash = 76, NumpadEnter = 160,
    }

    /// <summary>A key press, e.g. from a hardware barcode scanner in keyboard mode.</summary>
    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        /// <summary>Stand-in: a key event carrying the character it types.</summary>
        public KeyEvent(KeyEventActions action, Keycode code, char unicodeChar) : this(action, code)
        {
            UnicodeChar = unicodeChar;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        public int UnicodeChar { get; }

        public int RepeatCount { get; set; }

        public string Characters { get; set; }

        public char DisplayLabel => (char)UnicodeChar;

        /// <summary>
        /// The meta state is ignored, so shift and other modifiers never change the character as
        /// they do on Android.
        /// </summary>
        public int GetUnicodeChar(int metaState) => UnicodeChar;
    }

    public class View : Java.Lang.Object
    {
        public View()
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string ContentDescription { get; set; }

        public int Id { get; set; }

        public bool Enabled { get; set; } = true;

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }
}

namespace Android.Text
{
    public interface IEditable
    {
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        private string _text;

        public TextView()
        {
        }

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => _text;
            set
            {
                // Setting the same text raises nothing here, and the event always carries a null
                // Editable. Android notifies text watchers on every set and passes the text.
                if (_text == value)
                    return;
                _text = value;
                AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs(null));
            }
        }

        public string Hint { get; set; }

        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
    }

    public class Button : TextView
    {
        public Button()
        {
        }

        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class SeekBar : View
    {
        private int _progress;

        /// <summary>
        /// Lowering Max does not pull an existing Progress down to it, as Android's setMax does.
        /// </summary>
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => _progress;
            set
            {
                var clamped = Math.Max(0, Math.Min(Max, value));
                if (_progress == clamped)
                    return;
                _progress = clamped;
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, clamped, false));
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
            {
                SeekBar = seekBar;
                Progress = progress;
                FromUser = fromUser;
            }

            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    public class RadioGroup : View
    {
        public int CheckedRadioButtonId { get; private set; } = -1;

        public void Check(int id)
        {
            if (CheckedRadioButtonId == id)
                return;
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }
    }

    public class RatingBar : View
    {
        private float _rating;

        public float Rating
        {
            get => _rating;
            set
            {
                // The value is stored as given, with no clamping to the star count or rounding to
                // a step size as Android does.
                if (_rating == value)
                    return;
                _rating = value;
                RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(this, value, false));
            }
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(RatingBar ratingBar, float rating, bool fromUser)
            {
                RatingBar = ratingBar;
                Rating = rating;
                FromUser = fromUser;
            }

            public RatingBar RatingBar { get; }
            public float Rating { get; }
            public bool FromUser { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A short message; Show() hands it to AndroidHost.ToastShown.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Context and duration are ignored. Only the text reaches AndroidHost when Show runs.
        /// </summary>
        public static Toast MakeText(Context context, string text, [Android.Runtime.GeneratedEnum] ToastLength duration) => new Toast(text);

        public void Show() => Android.StandIn.AndroidHost.ShowToast(_text);
    }
}
