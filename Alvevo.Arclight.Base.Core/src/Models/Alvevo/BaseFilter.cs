/*
 * Bindable filter model for MvvmCross views. Each property keeps a backing field and raises a
 * property-change notification only when the new value differs from the stored one, so assigning
 * the same value again fires nothing. The string properties compare ordinally, so a change in
 * letter case alone still counts as a change and notifies. Reset is an empty virtual hook that
 * subclasses can override with their own logic.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using MvvmCross.Base;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class BaseFilter : BaseItemViewModel
    {
        public const string NotImplemented = "not_implemented";

        /// <summary>
        /// Starts as the class name text, so Type reads "BaseFilter" until a setter or a subclass
        /// assigns another value.
        /// </summary>
        private string type = nameof(BaseFilter);
        private bool isTampered;
        private bool isAvailable;
        private string name;
        private int sequenceNumber;
        private bool isAllSelected;
        private bool isTemperedReversed;

        public bool IsTampered
        {
            get => isTampered;
            set
            {
                // Skips the notification when nothing changed, so bound views are not refreshed
                // for no-op assignments; the other setters follow the same guard.
                if (isTampered == value)
                    return;

                isTampered = value;
                RaisePropertyChanged(() => IsTampered);
            }
        }

        public bool IsAvailable
        {
            get => isAvailable;
            set
            {
                if (isAvailable == value)
                    return;

                isAvailable = value;
                RaisePropertyChanged(() => IsAvailable);
            }
        }

        public string Name
        {
            get => name;
            set
            {
                // Ordinal comparison is case-sensitive and treats two nulls as equal, so setting
                // null over null raises nothing.
                if (string.Equals(name, value, System.StringComparison.Ordinal))
                    return;

                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public string Type
        {
            get => type;
            set
            {
                if (string.Equals(type, value, System.StringComparison.Ordinal))
                    return;

                type = value;
                RaisePropertyChanged(() => Type);
            }
        }

        public int SequenceNumber
        {
            get => sequenceNumber;
            set
            {
                if (sequenceNumber == value)
                    return;

                sequenceNumber = value;
                RaisePropertyChanged(() => SequenceNumber);
            }
        }

        public bool IsAllSelected
        {
            get => isAllSelected;
            set
            {
                if (isAllSelected == value)
                    return;

                isAllSelected = value;
                RaisePropertyChanged(() => IsAllSelected);
            }
        }

        public bool IsTemperedReversed
        {
            get => isTemperedReversed;
            set
            {
                if (isTemperedReversed == value)
                    return;

                isTemperedReversed = value;
                RaisePropertyChanged(() => IsTemperedReversed);
            }
        }

        public BaseFilter()
        {

        }

        /// <summary>
        /// Does nothing in this class; because it is virtual, a derived filter can override it with
        /// its own reset behaviour.
        /// </summary>
        public virtual void Reset()
        {

        }
    }
}
