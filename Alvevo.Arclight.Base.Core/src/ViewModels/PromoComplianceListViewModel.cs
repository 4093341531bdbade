/*
 * Loads the journey-plan task list for the current supplier when the screen is initialized. The
 * constructor keeps the task repository, journey plan repository and dialogs, and hands the same
 * three to the base list view model. Initialize sets IsLoading, starts the load through
 * RunInBackground and returns a completed task at once, so loading continues after Initialize has
 * returned.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Repositories;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PromoComplianceListViewModel : BaseTaskListViewModel
    {
        private readonly ITaskRepository _taskRepository;
        private readonly IJourneyPlanRepository _journeyPlanRepository;
        private readonly IUserDialogs _dialogs;

        public PromoComplianceListViewModel(
            ITaskRepository taskRepository,
            IJourneyPlanRepository journeyPlanRepository,
            IUserDialogs userDialogs) : base(
            taskRepository, 
            journeyPlanRepository, 
            userDialogs)
        {
            _taskRepository = taskRepository;
            _journeyPlanRepository = journeyPlanRepository;
            _dialogs = userDialogs;
        }

        public override Task Initialize()
        {
            IsLoading = true;

            RunInBackground(async () =>
            {
                await InitializeJourneyPlanTaskListAsync(CurrentSupplier, false);

                // Cleared inside the background work only after the await completes; if the load
                // throws, this line is not reached.
                IsLoading = false;
            }, false, false);

            return Task.CompletedTask;
        }
    }
}
