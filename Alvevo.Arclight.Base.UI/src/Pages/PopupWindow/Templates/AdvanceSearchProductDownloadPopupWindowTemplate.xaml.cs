/*
 * Defines a Xamarin.Forms content view for a product download popup. It holds the title, message,
 * danger flag, cancel button settings, download command and download progress state as bindable
 * properties. A page or view model supplies these values through bindings, and the XAML half of
 * this partial class reads them. Every property is registered two-way, so a change made on the
 * view side flows back to the binding source. The class only stores values and contains no
 * download or progress logic.
 */
using System.Windows.Input;
using Xamarin.Forms;

using Alvevo.Arclight.Base.Core.Resources;

namespace Alvevo.Arclight.Base.UI.Pages.PopupWindow.Templates
{
    public partial class AdvanceSearchProductDownloadPopupWindowTemplate : ContentView
    {
        #region Bindable Properties

        #region IsDanger Property
        /// <summary>
        /// Defaults to false, so the popup starts out in its non-danger state until a binding sets
        /// it.
        /// </summary>
        public static readonly BindableProperty IsDangerProperty = BindableProperty.Create(nameof(IsDanger), typeof(bool), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), false, BindingMode.TwoWay);
        #endregion

        #region CanDownload Property
        public static readonly BindableProperty CanDownloadProperty = BindableProperty.Create(nameof(CanDownload), typeof(bool), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), false, BindingMode.TwoWay);
        #endregion

        #region Message Property
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), null, BindingMode.TwoWay);
        #endregion

        #region Title Property
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), null, BindingMode.TwoWay);
        #endregion

        #region CancelText Property
        /// <summary>
        /// AppResource.Okay is read once, when the static fields initialize, and then serves as the
        /// fixed default for every instance that does not bind or set CancelText.
        /// </summary>
        public static readonly BindableProperty CancelTextProperty = BindableProperty.Create(nameof(CancelText), typeof(string), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), AppResource.Okay, BindingMode.TwoWay);
        #endregion

        #region CancelCommand Property
        public static readonly BindableProperty CancelCommandProperty = BindableProperty.Create(nameof(CancelCommand), typeof(ICommand), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), null, BindingMode.TwoWay);
        #endregion

        #region CancelButtonHorizontalOption
        public static readonly BindableProperty CancelButtonHorizontalOptionCommandProperty = BindableProperty.Create(nameof(CancelButtonHorizontalOption), typeof(LayoutOptions), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), LayoutOptions.End, BindingMode.TwoWay);
        #endregion


        #region IsDownloading Property
        public static readonly BindableProperty IsDownloadingProperty = BindableProperty.Create(nameof(IsDownloading), typeof(bool), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), false, BindingMode.TwoWay);
        #endregion

        #region DownloadProgress Property
        /// <summary>
        /// The 0f literal keeps the default a float, matching the type declared for the property.
        /// </summary>
        public static readonly BindableProperty DownloadProgressProperty = BindableProperty.Create(nameof(DownloadProgress), typeof(float), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), 0f, BindingMode.TwoWay);
        #endregion

        #region DownloadProgressDisplay Property
        /// <summary>
        /// Nothing here derives this text from DownloadProgress, so whoever binds must update both,
        /// for example 0.5f alongside its own display text.
        /// </summary>
        public static readonly BindableProperty DownloadProgressDisplayProperty = BindableProperty.Create(nameof(DownloadProgressDisplay), typeof(string), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), null, BindingMode.TwoWay);
        #endregion

        #region DownloadCommand Property
        /// <summary>
        /// Stays null unless bound, which leaves the view with no command to run for a download.
        /// </summary>
        public static readonly BindableProperty DownloadCommandProperty = BindableProperty.Create(nameof(DownloadCommand), typeof(ICommand), typeof(AdvanceSearchProductDownloadPopupWindowTemplate), null, BindingMode.TwoWay);
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// These wrappers only call GetValue and SetValue. Bindings update the bindable properties
        /// directly and skip these setters, so logic added here would not run for bound changes.
        /// </summary>
        public bool IsDanger { get => (bool)GetValue(IsDangerProperty); set => SetValue(IsDangerProperty, value); }
        public bool CanDownload { get => (bool)GetValue(CanDownloadProperty); set => SetValue(CanDownloadProperty, value); }
        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string CancelText { get => (string)GetValue(CancelTextProperty); set => SetValue(CancelTextProperty, value); }
        public ICommand CancelCommand { get => (ICommand)GetValue(CancelCommandProperty); set => SetValue(CancelCommandProperty, value); }
        public LayoutOptions CancelButtonHorizontalOption { get => (LayoutOptions)GetValue(CancelButtonHorizontalOptionCommandProperty); set => SetValue(CancelButtonHorizontalOptionCommandProperty, value); }
        public bool IsDownloading { get => (bool)GetValue(IsDownloadingProperty); set => SetValue(IsDownloadingProperty, value); }
        public float DownloadProgress { get => (float)GetValue(DownloadProgressProperty); set => SetValue(DownloadProgressProperty, value); }
        public string DownloadProgressDisplay { get => (string)GetValue(DownloadProgressDisplayProperty); set => SetValue(DownloadProgressDisplayProperty, value); }
        public ICommand DownloadCommand { get => (ICommand)GetValue(DownloadCommandProperty); set => SetValue(DownloadCommandProperty, value); }
        #endregion

        public AdvanceSearchProductDownloadPopupWindowTemplate()
        {
            // Builds the visual tree from the XAML half of this class. It must run before any
            // named element from the markup is used.
            InitializeComponent();
        }
    }
}
