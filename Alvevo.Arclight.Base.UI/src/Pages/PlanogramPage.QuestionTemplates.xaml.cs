/*
 * Builds the data templates the planogram page uses to render question rows and the planogram
 * image. The attachment template takes its commands from the page's PlanogramViewModel, while the
 * other templates bind only to the item they display.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Questions;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class PlanogramPage : BaseContentPage<PlanogramViewModel>
    {
        private readonly DataTemplate attachmentQuestionTemplate = new DataTemplate(() =>
        {
            var view = new AttachmentQuestionView();
            // FindAncestorBindingContext walks up to the nearest ancestor whose binding context is
            // a PlanogramViewModel, because the row's own context is the question item, not the
            // page's view model.
            view.SetBinding(AttachmentQuestionView.AddAttachmentCommandProperty, new Binding("AddAttachmentCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PlanogramViewModel))));
            view.SetBinding(AttachmentQuestionView.ViewAttachmentCommandProperty, new Binding("ViewAttachmentCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PlanogramViewModel))));
            return view;
        });

        private readonly DataTemplate textQuestionTemplate = new DataTemplate(() =>
        {
            var view = new TextQuestionView();
            return view;
        });

        private readonly DataTemplate dropdownQuestionTemplate = new DataTemplate(() =>
        {
            var view = new DropdownQuestionView();
            return view;
        });

        private readonly DataTemplate planogramImageTemplate = new DataTemplate(() =>
        {
            var view = new CachedImage();
            view.SetValue(Element.AutomationIdProperty, "imgPlanogram");
            view.SetValue(CachedImage.AspectProperty, Aspect.AspectFit);
            // Decodes the image at the rendered view size rather than at full resolution.
            view.SetValue(CachedImage.DownsampleToViewSizeProperty, true);
            // Path is resolved against the templated item, so that item must expose
            // LargeImageUrl.URL.
            view.SetBinding(CachedImage.SourceProperty, new Binding("LargeImageUrl.URL"));
            return view;
        });
    }
}
