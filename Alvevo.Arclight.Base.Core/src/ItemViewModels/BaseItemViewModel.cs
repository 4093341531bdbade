/*
 * Common base for list item view models. It lazily resolves one app configuration service, shared
 * by every instance, to expose channel flags. OnChanged runs an action whenever a named property
 * of any INotifyPropertyChanged object changes. An IsNavigating flag is set around a single
 * awaited navigation action.
 */
using System;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross;
using System.Reactive.Linq;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.ItemViewModels
{
    public abstract class BaseItemViewModel : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// This is static, so the first access from any item resolves it once from the MvvmCross
        /// container, and every later item reuses it.
        /// </summary>
        private static IAppConfigurationService _appConfigurationService;
        private bool _isNavigating;

        internal IAppConfigurationService AppConfigurationService
        {
            get
            {
                if (_appConfigurationService == null)
                {
                    _appConfigurationService = Mvx.IoCProvider.Resolve<IAppConfigurationService>();
                }
                return _appConfigurationService;
            }
        }

        public bool IsDirectB2C
        {
            get
            {
                return AppConfigurationService.IsDirectB2C;
            }
        }
        public bool IsB2B
        {
            get
            {
                // This is only the negation of IsDirectB2C; IsDirect is read separately and is not
                // tied to either.
                return !IsDirectB2C;
            }
        }
        public bool IsDirect
        {
            get
            {
                return AppConfigurationService.IsDirect;
            }
        }

        /// <summary>
        /// JsonIgnore keeps this transient navigation state out of the item's JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsNavigating
        {
            get
            {
                return _isNavigating;
            }
            set
            {
                if (_isNavigating == value)
                {
                    return;
                }
                _isNavigating = value;
                RaisePropertyChanged(() => IsNavigating);
            }
        }

        /// <summary>
        /// Watches one of this item's own properties; see the overload taking the object to watch.
        /// </summary>
        public IDisposable OnChanged<T>(Expression<Func<T>> property, Action action, bool toRunImmediately = false)
            => OnChanged(this, property, action, toRunImmediately);

        public IDisposable OnChanged<T>(INotifyPropertyChanged obj, Expression<Func<T>> property, Action action, bool toRunImmediately = false)
        {
            // The immediate run happens before subscribing, so a change raised during this call is
            // not seen by the subscription.
            if (toRunImmediately)
            {
                action.Invoke();
            }

            // The handler is attached on Subscribe and detached when the returned IDisposable is
            // disposed. With a null obj nothing is attached, so the action never fires.
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        ev => { if (obj != null) { obj.PropertyChanged += ev; } },
                        ev => { if (obj != null) { obj.PropertyChanged -= ev; } })
                    .Where(x => x.EventArgs.PropertyName == GetName(property))
                    .Subscribe(_ =>
                    {
                        action.Invoke();
                    });
        }

        /// <summary>
        /// Runs the action only when no navigation is already in progress. A skipped call returns
        /// before the finally block, so it leaves the flag of the running call set.
        /// </summary>
        public async Task EnsureSingleNavigationAsync(Func<Task> action)
        {
            if (IsNavigating)
            {
                return;
            }

            try
            {
                IsNavigating = true;
                await action.Invoke();
            }
            finally
            {
                IsNavigating = false;
            }
        }

        private string GetName<T>(Expression<Func<T>> property)
        {
            var expression = property.Body as MemberExpression;
            return expression?.Member.Name;
        }
    }
}
