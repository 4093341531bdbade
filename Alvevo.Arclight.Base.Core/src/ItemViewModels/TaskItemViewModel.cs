/*
 * Holds the bindable state of one task row: selection, completion, pending upload, names, the task
 * itself, permissions and delivery-order details. Each setter ignores an equal value; otherwise it
 * raises its own change plus those of the properties derived from it. That keeps IsNotPerformed,
 * IsTripV2DeliveryTask, DeliveryOrderId and DeliveryDocumentNumberAndStatusString in step with
 * bindings, even though they have no setters of their own.
 */
using Alvevo.Arclight.Base.Core.Models.Tasks;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class TaskItemViewModel : BaseItemViewModel
    {
        bool _isSelected;
        bool _isCompleted;
        bool _isPendingUpload;
        string _name;
        string _genericName;
        ITask _task;
        bool _canPerform;
        bool _isAdhoc;
        string _deliveryDocumentNumber;
        string _deliveryOrderStatus;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                if (_isCompleted == value)
                {
                    return;
                }

                _isCompleted = value;
                // IsNotPerformed is derived from this and from IsPendingUpload, so its change is
                // raised here and in IsPendingUpload's setter.
                RaisePropertyChanged(() => IsNotPerformed);
                RaisePropertyChanged(() => IsCompleted);
            }
        }

        public bool IsPendingUpload
        {
            get => _isPendingUpload;
            set
            {
                if (_isPendingUpload == value)
                {
                    return;
                }

                _isPendingUpload = value;
                RaisePropertyChanged(() => IsNotPerformed);
                RaisePropertyChanged(() => IsPendingUpload);
            }
        }

        /// <summary>
        /// True only when the task is neither completed nor pending upload; for example, completed
        /// false and pending true gives false.
        /// </summary>
        public bool IsNotPerformed => !IsPendingUpload && !IsCompleted;

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison, so a change in case alone still counts as a new value.
                if (string.Equals(_name, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string GenericName
        {
            get => _genericName;
            set
            {
                if (string.Equals(_genericName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _genericName = value;
                RaisePropertyChanged(() => GenericName);
            }
        }

        public ITask Task
        {
            get => _task;
            set
            {
                // object.Equals treats two nulls as equal and otherwise defers to the task's
                // Equals, so an equal task raises nothing.
                if (object.Equals(_task, value))
                {
                    return;
                }

                _task = value;
                // Both delivery properties are read from Task, so they are announced again
                // whenever it changes.
                RaisePropertyChanged(() => IsTripV2DeliveryTask);
                RaisePropertyChanged(() => DeliveryOrderId);
                RaisePropertyChanged(() => Task);
            }
        }

        public bool CanPerform
        {
            get => _canPerform;
            set
            {
                if (_canPerform == value)
                {
                    return;
                }

                _canPerform = value;
                RaisePropertyChanged(() => CanPerform);
            }
        }

        public bool IsAdhoc
        {
            get => _isAdhoc;
            set
            {
                if (_isAdhoc == value)
                {
                    return;
                }
                _isAdhoc = value;
                RaisePropertyChanged(() => IsAdhoc);
            }
        }

        public bool IsTripV2DeliveryTask
        {
            get
            {
                // Requires a DeliveryTask whose TaskType is exactly "delivery" (case-sensitive)
                // with both TripId and OrderId set; only then does IsFromJpV2Trip decide, and any
                // other task gives false.
                if (Task is DeliveryTask task && task.TaskType == "delivery")
                {
                    if (task.TripId != null && task.OrderId != null)
                    {
                        return (Task as DeliveryTask).IsFromJpV2Trip;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Null for any task that is not a DeliveryTask, or when no task is set.
        /// </summary>
        public int? DeliveryOrderId => (Task as DeliveryTask)?.OrderId;

        public string DeliveryDocumentNumber
        {
            get => _deliveryDocumentNumber;
            set
            {
                if (string.Equals(_deliveryDocumentNumber, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _deliveryDocumentNumber = value;
                // The combined string is built from this value, so its change is raised as well.
                RaisePropertyChanged(() => DeliveryDocumentNumberAndStatusString);
                RaisePropertyChanged(() => DeliveryDocumentNumber);
            }
        }

        public string DeliveryOrderStatus
        {
            get => _deliveryOrderStatus;
            set
            {
                if (string.Equals(_deliveryOrderStatus, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _deliveryOrderStatus = value;
                // The combined string also depends on this value, so its change is raised here
                // too.
                RaisePropertyChanged(() => DeliveryDocumentNumberAndStatusString);
                RaisePropertyChanged(() => DeliveryOrderStatus);
            }
        }

        public string DeliveryDocumentNumberAndStatusString
        {
            get
            {
                string hashtag = "#";
                // For number "1042" and status "Shipped" this gives "#1042 ∙ Shipped"; null parts
                // concatenate as empty, giving "# ∙ " when both are unset.
                return hashtag + DeliveryDocumentNumber + " ∙ " + DeliveryOrderStatus;
            }
        }
    }
}
