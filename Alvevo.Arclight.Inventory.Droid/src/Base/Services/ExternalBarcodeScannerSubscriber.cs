using System;
using System.Collections.Concurrent;
using System.Text;
using Android.Views;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Droid.Services
{
    /// <summary>
    /// Collects the keys a hardware barcode scanner types (in keyboard mode) and hands the code to
    /// the current subscriber when the scanner sends Enter. Only one page listens at a time: the latest
    /// still subscribed, so a page that unsubscribes hands the keys back to the one it covered (the
    /// stock cart, a tab, is not told when it is shown again).
    /// </summary>
    public class ExternalBarcodeScannerSubscriber : IExternalBarcodeScannerSubscriber
    {
        private readonly StringBuilder _scannedText = new StringBuilder();
        private readonly ConcurrentStack<Action<string>> _resultHandlers = new ConcurrentStack<Action<string>>();

        public void Subscribe(Action<string> resultHandler)
        {
            _scannedText.Clear();
            _resultHandlers.Push(resultHandler);
        }

        public void Unsubscribe()
        {
            _resultHandlers.TryPop(out _);
            _scannedText.Clear();
        }

        /// <summary>
        /// Called by the main activity for each key event; true when the key was taken as scanner
        /// input. Without a subscriber, or for the back key, the key is left to the activity.
        /// </summary>
        public bool OnKeyEvent(KeyEvent e)
        {
            _resultHandlers.TryPeek(out var resultHandler);
            if (resultHandler == null || e == null || e.KeyCode == Keycode.Back)
                return false;

            if (e.Action == KeyEventActions.Multiple && !string.IsNullOrEmpty(e.Characters))
            {
                _scannedText.Append(e.Characters);
                return true;
            }

            if (e.Action != KeyEventActions.Down)
                return e.Action == KeyEventActions.Up && (IsEnter(e.KeyCode) || e.UnicodeChar != 0);

            if (IsEnter(e.KeyCode))
            {
                var scannedText = _scannedText.ToString().Trim();
                _scannedText.Clear();
                if (scannedText.Length > 0)
                    resultHandler(scannedText);
                return true;
            }

            if (e.UnicodeChar == 0)
                return false;

            _scannedText.Append((char)e.UnicodeChar);
            return true;
        }

        private static bool IsEnter(Keycode keyCode)
        {
            return keyCode == Keycode.Enter || keyCode == Keycode.NumpadEnter;
        }
    }
}
