/*
 * Shows a report whose title and content come from the navigation parameter; Initialize copies the
 * content into a bindable property once.
 */
using System.Threading.Tasks;
using System;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ReportViewModel : BaseViewModel<ReportsParameter>
    {
        private string _content;
        public override string Title => InitialParameter.Title;
        public string Content
        {
            get => _content;
            set
            {
                // Ordinal comparison, so a notification is raised only when the text actually
                // differs.
                if (string.Equals(_content, value, StringComparison.Ordinal)) return;

                _content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        public override Task Initialize()
        {
            Content = InitialParameter.Content;

            return Task.CompletedTask;
        }
    }
}
