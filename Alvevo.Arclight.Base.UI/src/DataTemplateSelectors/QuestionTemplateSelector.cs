/*
 * Picks a question input layout from the string Type of an LvTaskQuestion: attachment, free text
 * or dropdown.
 */
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.DataTemplateSelectors
{
    public class QuestionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AttachmentQuestionTemplate { get; set; }
        public DataTemplate TextQuestionTemplate { get; set; }
        public DataTemplate DropdownQuestionTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws if the item is not an LvTaskQuestion.
            LvTaskQuestion question = (LvTaskQuestion) item;
            // Matching is exact and case-sensitive, so "Text" or a null Type falls to the default
            // text layout.
            switch (question.Type)
            {
                case "attachment":
                return AttachmentQuestionTemplate;

                case "text":
                return TextQuestionTemplate;

                case "select":
                return DropdownQuestionTemplate;

                default:
                return TextQuestionTemplate;
            }
        }
    }
}
