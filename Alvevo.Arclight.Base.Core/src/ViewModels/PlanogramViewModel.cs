/*
 * Sets up a planogram question by loading its reference image and then the task question. All of
 * the work comes from the base attachment question view model.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PlanogramViewModel : BaseAttachmentQuestionViewModel
    {
        public PlanogramViewModel(IAttachmentService attachmentService, IJourneyPlanRepository journeyPlanRepository, ISessionService sessionService, IUserDialogs userDialogs) : base(attachmentService, journeyPlanRepository, sessionService, userDialogs)
        {
        }

        public override Task Initialize()
        {
            // Both initialize calls run synchronously on the caller's thread, so the loading flag
            // is only true while they run.
            IsLoading = true;
            InitializeReferenceImage();
            InitializeTaskQuestion();
            IsLoading = false;
            return Task.CompletedTask;
        }
    }
}
