/*
 * Holds one selectable language entry for a list: a display name, a culture string, a selection
 * flag and an SVG icon path. Each of these raises a change notification only when its value
 * actually changes, with strings compared ordinally. Whether the entry shows a flag is fixed at
 * construction, since IsShowingFlag has no setter and so never notifies.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class LanguageItemViewModel : BaseItemViewModel
    {
        private string _language;
        private string _culture;
        private bool _isSelected;
        private string _svgIconPath;

        /// <summary>
        /// The flag choice is the only constructor argument; the other properties start as null or
        /// false until set.
        /// </summary>
        public LanguageItemViewModel(bool isShowingFlag)
        {
            IsShowingFlag = isShowingFlag;
        }
        

        public string Language
        {
            get => _language;
            set
            {
                if (string.Equals(_language, value,StringComparison.Ordinal))
                {
                    return;
                }

                _language = value;
                RaisePropertyChanged(() => Language);
            }
        }

        public string Culture
        {
            get => _culture;
            set
            {
                if (string.Equals(_culture, value, StringComparison.Ordinal))
                {
                    return;
                }

                _culture = value;
                RaisePropertyChanged(()=>Culture);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Comparing first keeps a repeated selection of the same row from re-raising
                // IsSelected.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(()=>IsSelected);
            }
        }

        public string SvgIconPath
        {
            get => _svgIconPath;
            set
            {
                if (string.Equals(_svgIconPath,value,StringComparison.Ordinal))
                {
                    return;
                }

                _svgIconPath = value;
                RaisePropertyChanged(()=>SvgIconPath);
            }
        }

        public bool IsShowingFlag { get; }
    }
}
