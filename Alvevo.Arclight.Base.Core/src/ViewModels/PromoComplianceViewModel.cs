/*
 * Sets up a promo compliance question screen by calling the base class's reference-image setup and
 * then its task-question setup, with IsLoading raised around both. Neither call is awaited, and
 * the completed task is returned right after them.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using MvvmCross.ViewModels;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PromoComplianceViewModel : BaseAttachmentQuestionViewModel
    {
        public PromoComplianceViewModel(
            IAttachmentService attachmentService,
            IJourneyPlanRepository journeyPlanRepository,
            ISessionService sessionService,
            IUserDialogs userDialogs) : base(
            attachmentService, 
            journeyPlanRepository, 
            sessionService,
            userDialogs)
        {
        }

        public override Task Initialize()
        {
            IsLoading = true;

            InitializeReferenceImage();
            InitializeTaskQuestion();

            IsLoading = false;
            return Task.CompletedTask;
        }
    }
}
