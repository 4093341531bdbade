/*
 * Builds the data templates that turn each kind of question into its view on the question page,
 * each one creating a new view whenever the template is used. The attachment view also gets its
 * add and view commands bound from the page's QuestionViewModel.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Questions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class QuestionPage : BaseContentPage<QuestionViewModel>
    {
        private static DataTemplate CreateAttachmentQuestionTemplate()
        {
            return new DataTemplate(() =>
            {
                var attachmentQuestionView = new AttachmentQuestionView();
                // The source is not the item's own binding context: FindAncestorBindingContext
                // walks up the visual tree to the first ancestor whose BindingContext is a
                // QuestionViewModel, and binds that view model's command.
                attachmentQuestionView.SetBinding(
                    AttachmentQuestionView.AddAttachmentCommandProperty,
                    new Binding("AddAttachmentCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(QuestionViewModel))));
                // This is found the same way as the add command, so both commands come from the
                // same ancestor view model.
                attachmentQuestionView.SetBinding(
                    AttachmentQuestionView.ViewAttachmentCommandProperty,
                    new Binding("ViewAttachmentCommand",
                        source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(QuestionViewModel))));
                return attachmentQuestionView;
            });
        }

        private static DataTemplate CreateTextQuestionTemplate()
        {
            return new DataTemplate(() => new TextQuestionView());
        }

        private static DataTemplate CreateDropdownQuestionTemplate()
        {
            return new DataTemplate(() => new DropdownQuestionView());
        }
    }
}
