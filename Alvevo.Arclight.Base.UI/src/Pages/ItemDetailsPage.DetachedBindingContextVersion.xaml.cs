/*
 * Shows item details for an ItemDetailsViewModel, wrapped in a navigation page, and drops its
 * binding context while hidden. OnDisappearing stores the context in a field and clears it, and
 * OnAppearing puts it back before the base handler runs.
 */
using MvvmCross.Forms.Presenters.Attributes;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Effects;
using System;
using Syncfusion.XForms.Buttons;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        public ItemDetailsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the last view model between disappearing and appearing again; it is not cleared
        /// after a restore.
        /// </summary>
        private object _detachedBindingContext;

        protected override void OnAppearing()
        {
            // Restores only when nothing has set a new context while the page was hidden, so a
            // newer context is kept.
            if (this.BindingContext == null && _detachedBindingContext != null)
            {
                this.BindingContext = _detachedBindingContext;
            }

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // The base handler runs first, while the view model is still attached.
            base.OnDisappearing();

            // Detaches every binding from the view model when the page leaves. OnAppearing
            // restores it when the page is shown again.
            _detachedBindingContext = this.BindingContext;
            this.BindingContext = null;

        }

        void OnUomTapped(object sender, System.EventArgs e)
        {
            if (this.BindingContext != null)
            {
                // Yields null unless the sender is an ImageButton with a FontImageSource, which
                // skips the glyph check.
                var imgButton = (sender as Xamarin.Forms.ImageButton)?.Source as Xamarin.Forms.FontImageSource;

                if (imgButton != null && (imgButton.Glyph == "\ue8b8" || imgButton.Glyph == "\ue8b9"))
                {
                    return;
                }
            }
        }
    }
}
