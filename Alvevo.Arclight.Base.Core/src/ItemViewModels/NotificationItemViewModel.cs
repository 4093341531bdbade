/*
 * Wraps one notification for display. Raw fields such as the message, timestamp, read flag and
 * target identifiers are plain notifying properties, while Title, DisplayMessage and Date are
 * computed from them on each read. Each setter returns early on an equal value. Otherwise it
 * stores the value and raises notifications for the computed properties that depend on it before
 * its own, so views bound to Title, DisplayMessage or Date refresh when TargetView, Message,
 * MessageEdited or DateTime change.
 */
using System;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class NotificationItemViewModel : BaseItemViewModel
    {
        public NotificationItemViewModel()
        {
        }

        private int _id;
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }

        /// <summary>
        /// Both are recomputed on every read; GetTitle maps TargetView to a title and GetMessage
        /// chooses between the edited and original text.
        /// </summary>
        public string Title => this.GetTitle();
        public string DisplayMessage => this.GetMessage();

        private string _message;
        public string Message
        {
            get => _message;
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                // DisplayMessage depends on Message through GetMessage, so it is announced
                // whenever Message changes; the MessageEdited setter does the same.
                RaisePropertyChanged(() => DisplayMessage);
                RaisePropertyChanged(() => Message);
            }
        }

        private string _messageEdited;
        public string MessageEdited
        {
            get => _messageEdited;
            set
            {
                if (string.Equals(_messageEdited, value, StringComparison.Ordinal))
                {
                    return;
                }

                _messageEdited = value;
                RaisePropertyChanged(() => DisplayMessage);
                RaisePropertyChanged(() => MessageEdited);
            }
        }

        /// <summary>
        /// Resolves to the date part of the stored DateTime property with the time at midnight, so
        /// a value at 14:30 on a day becomes 00:00 on that same day.
        /// </summary>
        public DateTime Date => DateTime.Date;

        private DateTime _dateTime;
        public DateTime DateTime
        {
            get => _dateTime;
            set
            {
                // The static DateTime.Equals compares the two values' ticks only, so two values
                // that differ only in Kind count as equal and raise no notification.
                if (DateTime.Equals(_dateTime, value))
                {
                    return;
                }

                _dateTime = value;
                RaisePropertyChanged(() => Date);
                RaisePropertyChanged(() => DateTime);
            }
        }

        private bool _isRead;
        public bool IsRead
        {
            get => _isRead;
            set
            {
                if (_isRead == value)
                {
                    return;
                }

                _isRead = value;
                RaisePropertyChanged(() => IsRead);
            }
        }

        private string _subdomain;
        public string Subdomain
        {
            get => _subdomain;
            set
            {
                if (string.Equals(_subdomain, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subdomain = value;
                RaisePropertyChanged(() => Subdomain);
            }
        }

        private int _targetCategoryId;
        public int TargetCategoryId
        {
            get => _targetCategoryId;
            set
            {
                if (_targetCategoryId == value)
                {
                    return;
                }

                _targetCategoryId = value;
                RaisePropertyChanged(() => TargetCategoryId);
            }
        }


        private string _targetCategoryName;
        public string TargetCategoryName
        {
            get => _targetCategoryName;
            set
            {
                if (string.Equals(_targetCategoryName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _targetCategoryName = value;
                RaisePropertyChanged(() => TargetCategoryName);
            }
        }

        private int _targetOrderId;
        public int TargetOrderId
        {
            get => _targetOrderId;
            set
            {
                if (_targetOrderId == value)
                {
                    return;
                }

                _targetOrderId = value;
                RaisePropertyChanged(() => TargetOrderId);
            }
        }

        private int _targetProductId;
        public int TargetProductId
        {
            get => _targetProductId;
            set
            {
                if (_targetProductId == value)
                {
                    return;
                }

                _targetProductId = value;
                RaisePropertyChanged(() => TargetProductId);
            }
        }

        private string _targetView;
        public string TargetView
        {
            get => _targetView;
            set
            {
                if (string.Equals(_targetView, value, StringComparison.Ordinal))
                {
                    return;
                }

                _targetView = value;
                // Title is derived from TargetView, so it is announced first.
                RaisePropertyChanged(() => Title);
                RaisePropertyChanged(() => TargetView);
            }
        }

        private string GetTitle()
        {
            // A null TargetView is replaced through the setter. Reading Title can therefore store
            // an empty string and raise Title and TargetView notifications once.
            if (TargetView == null) TargetView = string.Empty;
            // Any view name containing "committed" is shown as "Order", so "order_committed" gives
            // "Order". The match is case-sensitive, and any other value, including empty, is
            // returned unchanged as the title.
            if (TargetView.Contains("committed")) return "Order";
            return TargetView;
        }

        private string GetMessage()
        {
            // An edited message takes precedence when it is neither null nor empty; otherwise the
            // original Message is returned, which may itself be null.
            if (!string.IsNullOrEmpty(MessageEdited))
            {
                return MessageEdited;
            }
            else
            {
                return Message;
            }
        }
    }
}
