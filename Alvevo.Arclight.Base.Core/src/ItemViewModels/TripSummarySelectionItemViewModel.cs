/*
 * Holds one labelled checkbox option in a trip summary selection list, raising a change
 * notification only when the checked state or the label text actually changes.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
	public class TripSummarySelectionItemViewModel : BaseItemViewModel
	{
		private bool _isChecked;
		private string _tripSummarySelectionLabel;

		public bool IsChecked
		{
			get => _isChecked;
			set
			{
				if (_isChecked == value)
					return;
				_isChecked = value;
				RaisePropertyChanged(() => IsChecked);
			}
		}

		public string TripSummarySelectionLabel
		{
			get => _tripSummarySelectionLabel;
			set
			{
				if (string.Equals(_tripSummarySelectionLabel, value))
					return;
				_tripSummarySelectionLabel = value;
				RaisePropertyChanged(() => TripSummarySelectionLabel);
			}
		}
    }
}
