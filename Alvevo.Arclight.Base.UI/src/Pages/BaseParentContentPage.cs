/*
 * Provides the base page for these MvvmCross views. It lets each navigation request override how
 * the page is presented, recolors the navigation bar whenever a page appears, and forwards
 * disappearing and teardown to the view model. Teardown is detected when the platform renderer
 * attached to the page is cleared, using a platform property found by reflection; the view model
 * is then destroyed and OnDestroyed runs for subclasses. OnChanged gives subclasses a disposable
 * subscription to one property's change notifications.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace Alvevo.Arclight.Base.UI.Pages
{
    /// <summary>
    /// Base contentpage
    /// </summary>
    public class BaseParentContentPage<TViewModel> : MvxContentPage<TViewModel>, IMvxOverridePresentationAttribute where TViewModel : class, IMvxViewModel
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseParentContentPage()
        {
        }


        /// <summary>
        /// Presentation attribute Methode
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            // Null presentation values skip straight to returning null.
            if (request.PresentationValues != null)
            {
                // ClearNavigationStack is checked before Tab, so a request carrying both keys is
                // shown as a content page with NoHistory; only the key's presence matters, not its
                // value.
                if (request.PresentationValues.ContainsKey("ClearNavigationStack"))
                {
                    return new MvxContentPagePresentationAttribute()
                    {
                        NoHistory = true
                    };
                }
                else if (request.PresentationValues.ContainsKey("Tab"))
                {
                    return new MvxTabbedPagePresentationAttribute(TabbedPosition.Tab)
                    {
                        Position = TabbedPosition.Tab
                    };
                }
            }

            // Null means no override, leaving the attribute to the presenter's usual lookup.
            return null;
        }

        /// <summary>
        /// OnAppearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance; only a main page that is a NavigationPage is recolored.
            SetApplicationTheme();
        }

        /// <summary>
        /// Observe PropertyChanged Event
        /// </summary>
        public IDisposable OnChanged<T>(INotifyPropertyChanged obj, Expression<Func<T>> property, Action action, bool toRunImmediately = false)
        {
            // With toRunImmediately the action runs once before subscribing; for example
            // OnChanged(vm, () => vm.Title, Refresh, true) calls Refresh now and again on each
            // "Title" change.
            if (toRunImmediately)
            {
                action();
            }
            // The handlers are attached on Subscribe and removed when the returned IDisposable is
            // disposed; a null obj gives a subscription that never fires.
            return Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                    addHandler: ev => { if (obj != null) obj.PropertyChanged += ev; },
                    removeHandler: ev => { if (obj != null) obj.PropertyChanged -= ev; }
                )
                .Where(x =>
                {
                    // The name is read again from the expression for each event, and only a
                    // matching PropertyName passes.
                    return x.EventArgs.PropertyName == GetName(property);
                })
                .Subscribe(_ =>
                {
                    action();
                });
        }

        private string GetName<T>(Expression<Func<T>> property)
        {
            var expression = property.Body as MemberExpression;
            // Only a member-access body such as () => vm.Title yields a name ("Title"); any other
            // body yields null.
            return expression?.Member.Name;
        }

        /// <summary>
        /// handler of application theme
        /// </summary>
        private static void SetApplicationTheme()
        {
            if (Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.NavigationPage navigationPage)
            {
                navigationPage.BarTextColor = Color.White;
                navigationPage.BarBackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            }
        }

        /// <summary>
        /// OnDisappearing
        /// </summary>
        protected override void OnDisappearing()
        {
            // Both view model lifecycle calls are made together here.
            ViewModel?.ViewDisappearing();
            ViewModel?.ViewDisappeared();
        }

        /// <summary>
        /// OnPropertyChanged
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // The && limits the reflection lookup to Renderer changes; a null renderer value is
            // taken to mean the page has been detached, so the view model is destroyed and the
            // subclass hook runs.
            if (propertyName == "Renderer" && GetValue(GetRendererProperty()) == null)
            {
                ViewModel?.ViewDestroy(true);
                OnDestroyed();

            }
        }

        /// <summary>
        /// OnDestroyed
        /// </summary>
        protected virtual void OnDestroyed()
        {
        }

        private static BindableProperty GetRendererProperty()
        {
            // Builds an assembly-qualified name from the running platform, for example "Android"
            // gives Xamarin.Forms.Platform.Android.Platform in assembly
            // Xamarin.Forms.Platform.Android; Type.GetType returns null if that type cannot be
            // loaded, and the next line then throws.
            var type = Type.GetType("Xamarin.Forms.Platform." + Device.RuntimePlatform + ".Platform, Xamarin.Forms.Platform." +
                                    Device.RuntimePlatform);
            var field = type.GetField("RendererProperty",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            return field.GetValue(null) as BindableProperty;
        }
    }
}
