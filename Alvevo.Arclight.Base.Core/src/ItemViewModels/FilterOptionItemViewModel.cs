/*
 * Represents one selectable option in a filter list, with a display name, a code or search-filter
 * value, an annotation, selection and visibility flags, and an internal product variation whose
 * SKU is exposed as a derived property. Every setter compares with the stored value first and
 * raises a change notification only on a real change. GetIsSelectedObservable depends on that to
 * turn selection changes into a stream. The constructors set values through these setters, and
 * Copy makes a separate option holding only the text fields and the selection.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Enums;
using Alvevo.Arclight.Base.Core.Models.WordPress;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public class FilterOptionItemViewModel : BaseItemViewModel
    {
        string name;
        public string Name
        {
            get => name;
            set
            {
                // Ordinal comparison is case-sensitive, so changing "a" to "A" notifies. Null
                // against null counts as equal.
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;

                name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        string code;
        public string Code
        {
            get => code;
            set
            {
                if (string.Equals(code, value, StringComparison.Ordinal))
                    return;

                code = value;
                RaisePropertyChanged(() => Code);
            }
        }

        SearchFilterOption searchFilter;
        public SearchFilterOption SearchFilter
        {
            get => searchFilter;
            set
            {
                if (searchFilter == value)
                    return;

                searchFilter = value;
                RaisePropertyChanged(() => SearchFilter);
            }
        }

        string annotation;
        public string Annotation
        {
            get => annotation;
            set
            {
                if (string.Equals(annotation, value, StringComparison.Ordinal))
                    return;

                annotation = value;
                RaisePropertyChanged(() => Annotation);
            }
        }

        bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;

                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Options start visible, while isSelected starts false.
        /// </summary>
        bool isVisible = true;
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value)
                    return;

                isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }

        /// <summary>
        /// Read from the static ConstantValues on every access and never announced by a change
        /// notification here.
        /// </summary>
        public bool IsInventory => ConstantValues.IsInventory;

        WpVariation variaton;
        internal WpVariation Variaton
        {
            get => variaton;
            set
            {
                if (Equals(variaton, value))
                    return;

                variaton = value;
                // VariationSku is derived from Variaton, so its change is announced as well. It
                // becomes an empty string when the variation or its Sku is null.
                RaisePropertyChanged(() => VariationSku);
                RaisePropertyChanged(() => Variaton);
            }
        }

        internal string VariationSku => Variaton?.Sku ?? "";

        public FilterOptionItemViewModel()
        {
        }

        public FilterOptionItemViewModel(string name, string code, string annotation, bool isSelected = false)
            : this()
        {
            Name = name;
            Code = code;
            Annotation = annotation;
            IsSelected = isSelected;
        }

        public FilterOptionItemViewModel(string name, SearchFilterOption searchFilter, bool isSelected = false)
            : this()
        {
            Name = name;
            SearchFilter = searchFilter;
            IsSelected = isSelected;
        }

        public FilterOptionItemViewModel(string name, string code, bool isSelected = false)
            : this(name, code, null, isSelected)
        {
        }

        /// <summary>
        /// The null binds to the string code overload, giving a null code, a null annotation and an
        /// unselected option.
        /// </summary>
        public FilterOptionItemViewModel(string name)
            : this(name, null)
        {
        }

        /// <summary>
        /// SearchFilter, IsVisible and Variaton are not carried over, so the copy keeps the default
        /// search filter, is visible and has no variation.
        /// </summary>
        public FilterOptionItemViewModel Copy() =>
            new FilterOptionItemViewModel
            {
                Name = Name,
                Code = Code,
                Annotation = Annotation,
                IsSelected = IsSelected,
            };

        /// <summary>
        /// StartWith emits the option once at subscription, then emits it again each time
        /// IsSelected actually changes. For example, subscribing, setting true, then setting true
        /// again yields two values. Subscribing adds a PropertyChanged handler, and disposing the
        /// subscription removes it.
        /// </summary>
        public IObservable<FilterOptionItemViewModel> GetIsSelectedObservable() =>
            Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(ev => this.PropertyChanged += ev, ev => this.PropertyChanged -= ev)
                .Where(x => x.EventArgs.PropertyName == nameof(IsSelected))
                .Select(x => this)
                .StartWith(new[] { this });
    }
}
