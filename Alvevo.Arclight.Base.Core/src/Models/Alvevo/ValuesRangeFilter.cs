/*
 * A numeric range filter where a null MinValue or MaxValue means that side is unbounded; both
 * start null, and Reset returns them to null.
 */
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class ValuesRangeFilter : BaseFilter
    {
        private decimal? _minValue;

        private decimal? _maxValue;

        public decimal? MinValue
        {
            get => _minValue;
            set
            {
                // Nullable comparison treats two nulls as equal, so clearing an already empty
                // bound raises nothing.
                if (MinValue == value)
                    return;
                _minValue = value;
                RaisePropertyChanged(() => MinValue);
                RaisePropertyChanged(() => MinValue);
            }
        }

        public decimal? MaxValue
        {
            get => _maxValue;
            set
            {
                if (MaxValue == value)
                    return;
                _maxValue = value;
                RaisePropertyChanged(() => MaxValue);
                RaisePropertyChanged(() => MaxValue);
            }
        }

        public ValuesRangeFilter()
        {
            (MinValue, MaxValue) = (null, null);
            // Type records the runtime class name, which is this class's name unless a subclass is
            // constructed.
            Type = GetType().Name;
        }

        public override void Reset()
        {
            // IsTampered is cleared before the bounds, and the tuple assigns each bound through
            // its setter.
            IsTampered = false;
            (MinValue, MaxValue) = (null, null);
        }

        public ValuesRangeFilter Copy()
        {
            return new ValuesRangeFilter
            {
                IsTampered = IsTampered,
                IsAvailable = IsAvailable,
                Name = Name,
                Type = Type,
                SequenceNumber = SequenceNumber,
                MinValue = MinValue,
                MaxValue = MaxValue
            };
        }
    }
}
