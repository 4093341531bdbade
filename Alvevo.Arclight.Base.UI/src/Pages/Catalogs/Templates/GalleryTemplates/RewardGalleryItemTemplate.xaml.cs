/*
 * A Frame-based gallery item whose layout loads in the constructor, exposing one bindable boolean
 * flag that defaults to false and can be set through bindings or styles.
 */
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
    public partial class RewardGalleryItemTemplate : Frame
    {
        /// <summary>
        /// Registered with no change callback, so setting the flag only stores the value; any
        /// effect must come from whatever binds to it.
        /// </summary>
        public static readonly BindableProperty IsSubmissionModeProperty =
            BindableProperty.Create(nameof(IsSubmissionMode), typeof(bool), typeof(RewardGalleryItemTemplate), default(bool), propertyChanged: null);

        public RewardGalleryItemTemplate()
        {
            InitializeComponent();
        }

        #region Properties
        public bool IsSubmissionMode
        {
            get { return (bool)GetValue(IsSubmissionModeProperty); }
            set { SetValue(IsSubmissionModeProperty, value); }
        }
        #endregion
    }
}
