// Stand-in for MvvmCross (not served here): MvxNotifyPropertyChanged - INotifyPropertyChanged with
// RaisePropertyChanged (by name, by expression, by caller), RaiseAllPropertiesChanged, SetProperty,
// and InvokeOnMainThread(Async). Change events are raised on the main thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            return RaisePropertyChanged(GetPropertyName(property));
        }

        /// <summary>An empty property name tells listeners that every property may have changed.</summary>
        public Task RaiseAllPropertiesChanged()
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (PropertyChanged == null)
                return Task.CompletedTask;
            return InvokeOnMainThreadAsync(() => PropertyChanged?.Invoke(this, changedArgs));
        }

        /// <summary>Stores the value and raises the change; false (nothing raised) when it is equal to the old one.</summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            InvokeOnMainThreadAsync(action, maskExceptions);
        }

        protected Task InvokeOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxMainThreadAsyncDispatcher dispatcher))
                return dispatcher.ExecuteOnMainThreadAsync(action, maskExceptions);
            action();
            return Task.CompletedTask;
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            if (body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("The expression must name a property", nameof(property));
        }
    }
}
