/*
 * Gives the reward gallery item frame a bindable boolean submission-mode flag that is false by
 * default.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Alvevo.Arclight.Base.Core.ItemViewModels.CatalogItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RewardGalleryItemTemplate : Frame
    {
        /// <summary>
        /// TwoWay is the default binding mode, so bindings that omit a mode also push changes made
        /// on the frame back to their source.
        /// </summary>
        public static readonly BindableProperty IsSubmissionModeProperty =
            BindableProperty.Create(nameof(IsSubmissionMode), typeof(bool), typeof(RewardGalleryItemTemplate), false, BindingMode.TwoWay);

        public bool IsSubmissionMode
        {
            get => (bool)GetValue(IsSubmissionModeProperty);
            set => SetValue(IsSubmissionModeProperty, value);
        }
    }
}
