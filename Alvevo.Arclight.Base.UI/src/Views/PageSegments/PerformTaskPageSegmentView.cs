/*
 * Code-behind whose event handlers act on the view's binding context only when it is a
 * PerformTaskViewModel: one hides the menu, the other runs the view model's popup-dismiss command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using Syncfusion.SfListView.XForms;
using ZXing.Net.Mobile.Forms;
using Alvevo.Arclight.Base.Core.ViewModels;
using FFImageLoading.Svg.Forms;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class PerformTaskPageSegmentView : BaseSimpleContentView
    {

        #region Constructor

        public PerformTaskPageSegmentView()
        {
            // Loads the XAML-defined content of this view.
            InitializeComponent();
        }

        #endregion

        #region Event


        void CloseMenuContent(object sender, EventArgs e)
        {
            // The handler does nothing when the binding context is null or of another type.
            if (BindingContext is PerformTaskViewModel viewModel)
            {
                viewModel.IsMenuVisible = false;
            }
        }

        void ClosePopupContent(object sender, EventArgs e)
        {
            if (BindingContext is PerformTaskViewModel viewModel)
            {
                // Passes this view as the command parameter.
                viewModel.DismissPopupCommand.Execute(this);
            }
        }

    #endregion

}
}
