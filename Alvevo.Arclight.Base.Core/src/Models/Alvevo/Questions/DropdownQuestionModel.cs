/*
 * Holds the option chosen in a dropdown question's answer as one string.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Questions
{
    public class DropdownQuestionModel
    {
        public string SelectedOption { get; set; }
    }
}
