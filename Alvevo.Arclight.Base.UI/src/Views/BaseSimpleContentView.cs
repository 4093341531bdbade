/*
 * Runs an action whenever one named property of an INotifyPropertyChanged source changes, by
 * wrapping its PropertyChanged event in an Rx observable; disposing the returned subscription
 * detaches the handler.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    public class BaseSimpleContentView : ContentView
    {
        public IDisposable OnChanged<T>(
            INotifyPropertyChanged obj,
            Expression<Func<T>> property,
            Action action,
            Boolean toRunImmediately = false)
        {
            // This runs before subscribing, so the action sees the current state once even if no
            // event ever follows.
            if (toRunImmediately)
                action();

            // A null obj never gets a handler, so events never trigger the action.
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                                 ev => { if (obj != null) obj.PropertyChanged += ev; },
                                 ev => { if (obj != null) obj.PropertyChanged -= ev; })
                             .Where(x => x.EventArgs.PropertyName == GetName(property))
                             .Subscribe(_ => action());
        }

        /// <summary>
        /// This yields null when the lambda body is not a member access, such as () =&gt; a + b;
        /// then only events with a null PropertyName pass the filter.
        /// </summary>
        private String GetName<T>(Expression<Func<T>> property) =>
            (property.Body as MemberExpression)?.Member.Name;
    }
}
