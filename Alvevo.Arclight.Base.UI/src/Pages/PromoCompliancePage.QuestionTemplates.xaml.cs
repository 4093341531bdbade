/*
 * Connects the compliance page's question rotator to its view model and supplies item templates
 * for the question views. The constructor shows the view model's QuestionCell list in the rotator
 * and copies the selected index back into IndexNumber. When ViewModel changes, GetPromoCompliance
 * rebuilds QuestionCell and the rotator is pointed at the new list. The templates build
 * attachment, text, dropdown and reference-image views.
 */
using Alvevo.Arclight.Base.Core.Config;
using Alvevo.Arclight.Base.UI.Bindings;
using Alvevo.Arclight.Base.UI.Components.Questions;
using Alvevo.Arclight.Base.UI.Views.Questions;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class PromoCompliancePage : BaseContentPage<Core.ViewModels.PromoComplianceViewModel>
    {
        public PromoCompliancePage ()
        {
            InitializeComponent ();

            rotator.ShowIndicator = false;
            rotator.ItemsSource = ViewModel.QuestionCell;
            rotator.SelectedIndexChanged += Rotator_SelectedIndexChanged;
            // When ViewModel changes after construction, the handler swaps in a fresh question
            // list.
            This.PropertyChanged += This_PropertyChanged;
        }

        private void Rotator_SelectedIndexChanged (object sender, EventArgs e)
        {
            // Only indexes inside the list reach IndexNumber; with three questions, indexes 0 to 2
            // are copied and 3 is ignored.
            if (rotator.SelectedIndex <= (ViewModel.QuestionCell.Count - 1)) {
                ViewModel.IndexNumber = rotator.SelectedIndex;
            }
        }

        private void This_PropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            // The interpolation yields "ViewModel", so changes to other properties are ignored.
            if (e.PropertyName == $"{nameof (ViewModel)}") {
                ViewModel.QuestionCell = GetPromoCompliance ();
                rotator.ItemsSource = ViewModel.QuestionCell;
            }
        }

        /// <summary>
        /// Each read creates a new template. The commands come from the nearest ancestor
        /// PromoComplianceViewModel context, not from the question item.
        /// </summary>
        internal DataTemplate AttachmentQuestionTemplate => new DataTemplate (() => {
            var view = new AttachmentQuestionView ();
            view.SetBinding (AttachmentQuestionView.AddAttachmentCommandProperty,
                new Binding ("AddAttachmentCommand", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (Core.ViewModels.PromoComplianceViewModel))));
            view.SetBinding (AttachmentQuestionView.ViewAttachmentCommandProperty,
                new Binding ("ViewAttachmentCommand", source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestorBindingContext, typeof (Core.ViewModels.PromoComplianceViewModel))));
            return view;
        });

        internal DataTemplate TextQuestionTemplate => new DataTemplate (() => new TextQuestionView ());

        internal DataTemplate DropdownQuestionTemplate => new DataTemplate (() => new DropdownQuestionView ());

        internal DataTemplate ReferenceImageTemplate => new DataTemplate (() => {
            var image = new CachedImage {
                Aspect = Aspect.AspectFit,
                DownsampleToViewSize = true
            };
            // Binds to a nested path on each item's binding context.
            image.SetBinding (CachedImage.SourceProperty, "LargeImageUrl.URL");
            return image;
        });
    }
}
