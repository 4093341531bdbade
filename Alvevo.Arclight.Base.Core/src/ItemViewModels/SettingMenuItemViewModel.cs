/*
 * Holds one settings menu entry for binding: a visibility flag, display text, a font icon string,
 * a category and an async action. Each setter returns early when the value has not changed and
 * otherwise stores it and raises a change notification through the base class. The constructor
 * sends every argument through these setters, so the same change checks apply during construction.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class SettingMenuItemViewModel : BaseItemViewModel
    {
        bool isVisible;
        string text;
        string fontIcon;
        MenuCategory menuCategory;
        Func<Task> executeAsync;

        #region Properties
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                // Only a real change raises a notification, so setting the same value again causes
                // no update.
                if (isVisible == value)
                {
                    return;
                }
                isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        public string Text
        {
            get => text;
            set
            {
                // Ordinal comparison is case-sensitive, so "Wifi" to "WiFi" notifies, while null
                // to null is treated as unchanged.
                if (string.Equals(text, value, StringComparison.Ordinal))
                {
                    return;
                }
                text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public string FontIcon
        {
            get => fontIcon;
            set
            {
                if (string.Equals(fontIcon, value, StringComparison.Ordinal))
                {
                    return;
                }
                fontIcon = value;
                RaisePropertyChanged(() => FontIcon);
            }
        }

        public MenuCategory MenuCategory
        {
            get => menuCategory;
            set
            {
                if (menuCategory == value)
                {
                    return;
                }
                menuCategory = value;
                RaisePropertyChanged(() => MenuCategory);
            }
        }

        public Func<Task> ExecuteAsync
        {
            get => executeAsync;
            set
            {
                // Delegate equality compares target and method, so the same method on the same
                // instance is skipped, while a new closure object counts as a change.
                if (Equals(ExecuteAsync, value))
                {
                    return;
                }
                executeAsync = value;
                RaisePropertyChanged(() => ExecuteAsync);
            }
        }
        #endregion

        #region Constructor or overrides
        /// <summary>
        /// Values equal to the field defaults, such as a false isVisible or a null text, leave the
        /// field unchanged and raise nothing.
        /// </summary>
        public SettingMenuItemViewModel(string text, string fontIcon, Func<Task> func, bool isVisible, MenuCategory category)
        {
            this.Text = text;
            this.FontIcon = fontIcon;
            this.ExecuteAsync = func;
            this.IsVisible = isVisible;
            this.MenuCategory = category;
        }
        #endregion
    }
}
