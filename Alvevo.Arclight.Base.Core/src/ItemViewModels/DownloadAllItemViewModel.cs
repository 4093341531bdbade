/*
 * Tracks one entry in a download-all list. The entry has a fixed name, plus a task type, status
 * text, progress and total score, each of which raises a change notification when it actually
 * changes. The constructor fills the status and type through their setters, and the status
 * defaults to "Waiting" when none is given.
 */
using Alvevo.Arclight.Base.Core.Enums;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class DownloadAllItemViewModel : BaseItemViewModel
    {

        #region Properties

        public DownloadTaskType DownloadTaskTypes
        {
            get => _DownloadTaskTypes;
            set
            {
                if (_DownloadTaskTypes == value) return;
                _DownloadTaskTypes = value;
                RaisePropertyChanged(() => DownloadTaskTypes);
            }
        }
        private DownloadTaskType _DownloadTaskTypes;

        /// <summary>
        /// Get-only, so the name given to the constructor never changes.
        /// </summary>
        public string Name { get; }

        public string StatusDetails
        {
            get => _StatusDetails;
            set
            {
                if (string.Equals(_StatusDetails, value, System.StringComparison.Ordinal)) return;
                _StatusDetails = value;
                RaisePropertyChanged(() => StatusDetails);
            }
        }
        private string _StatusDetails;

        public float Progress
        {
            get => _Progress;
            set
            {
                // Exact float comparison means any difference, however small, raises a
                // notification.
                if (_Progress == value) return;
                _Progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }
        private float _Progress;

        public float TotalScore
        {
            get => _TotalScore;
            set
            {
                if (_TotalScore == value) return;
                _TotalScore = value;
                RaisePropertyChanged(() => TotalScore);
            }
        }
        private float _TotalScore;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The status and task type are assigned through the setters, so they follow the same
        /// change checks as later updates.
        /// </summary>
        public DownloadAllItemViewModel(string name, DownloadTaskType downloadTaskTypes, string statusDetails = "Waiting")
        {
            Name = name;
            StatusDetails = statusDetails;
            DownloadTaskTypes = downloadTaskTypes;
        }

        #endregion Constructors
    }
}
