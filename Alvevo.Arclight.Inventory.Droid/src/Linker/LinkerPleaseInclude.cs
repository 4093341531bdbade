/*
 * Gives the Xamarin linker code that touches Android widget events and properties, binding
 * interfaces, MvvmCross constructors and console members, so that those members are kept in the
 * linked app. Each Include overload only hooks an event, reads or assigns a property, or calls a
 * constructor on its argument type.
 */
using System;
using System.Windows.Input;
using Android.App;
using Android.Widget;
using Android.Content;
using System.Collections.Specialized;
using Android.Text;
using System.ComponentModel;
using Android.Views;
using MvvmCross.IoC;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;

namespace Alvevo.Arclight.Inventory.Droid.Linker
{
    /// <summary>
    /// AllMembers keeps every Include method, so the references inside them survive linking even
    /// when no code calls them.
    /// </summary>
    [global::Android.Runtime.Preserve (AllMembers=true)]
    public class LinkerPleaseInclude
    {
        public void Include (Button button)
        {
            // Hooking Click and reading and writing Text keeps the event and both property
            // accessors.
            button.Click += (s, e) => 
                button.Text = button.Text ?? "";
        }

        public void Include (View view)
        {
            view.Click += (s, e) => 
                view.ContentDescription = view.ContentDescription ?? "";
        }

        public void Include (TextView text)
        {
            text.AfterTextChanged += (sender, args) =>
                text.Text = text.Text ?? "";
            // Hint is read and written outside any handler, so both its accessors are referenced
            // directly.
            text.Hint = text.Hint ?? "";
        }

        public void Include (CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) =>
                cb.Checked = !cb.Checked;
        }

        public void Include (SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) =>
                sb.Progress = sb.Progress + 1;
        }

        public void Include (RadioGroup radioGroup)
        {
            radioGroup.CheckedChange += (sender, args) =>
                radioGroup.Check (args.CheckedId);
        }

        public void Include (RatingBar ratingBar)
        {
            ratingBar.RatingBarChange += (sender, args) =>
                ratingBar.Rating = 0f + ratingBar.Rating;
        }

        public void Include (Activity act)
        {
            act.Title = act.Title ?? "";
        }

        public void Include (ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                // Calling CanExecute and Execute keeps both interface methods, along with the
                // CanExecuteChanged event.
                if (command.CanExecute (null))
                    command.Execute (null);
            };
        }

        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (s, e) =>
            {
                // The format call reads all five event-argument properties in one expression, so
                // each getter is kept.
                var unused = string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems,
                    e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
            };
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var unused = e.PropertyName;
            };
        }

        public void Include(MvxPropertyInjector injector)
        {
            // The constructor is referenced so it is kept for types that are built by reflection
            // rather than by direct calls.
            new MvxPropertyInjector();
        }

        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();
            // Both the parameterless constructor and Dispose are referenced.
            new MvxTaskBasedBindingContext().Dispose();
        }

        public void Include(MvxViewModelViewTypeFinder viewModelViewTypeFinder)
        {
            new MvxViewModelViewTypeFinder(null, null);
        }

        public void Include(MvxNavigationService service, IMvxViewModelLoader loader)
        {
            new MvxNavigationService(null, loader);
            // The generic start type is closed over MvxNullViewModel, so that closed constructor
            // is kept.
            new MvxAppStart<MvxNullViewModel>(null, null);
        }

        public void Include(System.ConsoleColor color)
        {
            System.Console.Write(string.Empty);
            System.Console.WriteLine(string.Empty);
            var a = System.Console.ForegroundColor;
            // Setting several colours in a row references both the ForegroundColor setter and the
            // enum values used.
            System.Console.ForegroundColor = ConsoleColor.Red;
            System.Console.ForegroundColor = ConsoleColor.Yellow;
            System.Console.ForegroundColor = ConsoleColor.Magenta;
            System.Console.ForegroundColor = ConsoleColor.White;
            System.Console.ForegroundColor = ConsoleColor.Gray;
            System.Console.ForegroundColor = ConsoleColor.DarkGray;
        }
    }
}
