/*
 * Describes one bottom tab and builds its view model eagerly through the MvvmCross IoC container,
 * so each instance owns a fresh view model with injected dependencies.
 */
using MvvmCross;
using Alvevo.Arclight.Base.Core.ViewModels;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class BottomTabMeta
    {
        public string TabName { get; set; }
        public string TabIcon { get; set; }
        public Type ViewSegmentType { get; set; }
        public Type ViewModelType { get; set; }
        public BaseViewModel ViewModel { get; set; }
        public object Parameter { get; set; }

        public BottomTabMeta(string tabName, string tabIcon, Type viewSegmentType, Type viewModelType, object parameter = null)
        {
            TabName = tabName;
            TabIcon = tabIcon;
            ViewSegmentType = viewSegmentType;
            ViewModelType = viewModelType;

            Parameter = parameter;

            // ViewModelType must derive from BaseViewModel or this cast throws. A non-null
            // parameter also needs a public writable InitialParameter property on that type, found
            // by reflection, or SetValue fails.
            ViewModel = (BaseViewModel)Mvx.IoCProvider.IoCConstruct(ViewModelType);

            if(parameter != null)
                ViewModel.GetType().GetProperty("InitialParameter").SetValue(ViewModel, parameter);
        }
    }
}
