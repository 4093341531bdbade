/*
 * Bindable row for one monthly statement, with a period label, a URL and a selection flag. Each
 * setter returns early when the value is unchanged, using ordinal case-sensitive comparison for
 * strings. A change notification is raised only when the value actually changes.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class MonthlyStatementItemViewModel : BaseItemViewModel
    {
        private string monthlyStatementPeriod;
        private string url;
        private bool isSelected;

        public string MonthlyStatementPeriod
        {
            get => monthlyStatementPeriod;

            set
            {
                if (string.Equals(monthlyStatementPeriod, value, StringComparison.Ordinal))
                {
                    return;
                }

                monthlyStatementPeriod = value;
                RaisePropertyChanged(() => MonthlyStatementPeriod);
            }
        }

        public string Url
        {
            get => url;

            set
            {
                if (string.Equals(url, value, StringComparison.Ordinal))
                {
                    return;
                }

                url = value;
                RaisePropertyChanged(() => Url);
            }
        }

        public bool IsSelected
        {
            get => isSelected;

            set
            {
                if (isSelected == value)
                {
                    return;
                }

                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
