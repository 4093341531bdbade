/*
 * Loads the journey plan task list for the current supplier in the background and shows a loading
 * state while it runs. The repositories and dialog service are passed to the base list view model,
 * which does the actual loading.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.Repositories;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class PlanogramListViewModel : BaseTaskListViewModel
    {
        private readonly ITaskRepository _taskRepository;
        private readonly IJourneyPlanRepository _journeyPlanRepository;
        private readonly IUserDialogs _dialogs;

        public PlanogramListViewModel(ITaskRepository taskRepository, IJourneyPlanRepository journeyPlanRepository, IUserDialogs userDialogs) : base(taskRepository, journeyPlanRepository, userDialogs)
        {
            _taskRepository = taskRepository;
            _journeyPlanRepository = journeyPlanRepository;
            _dialogs = userDialogs;
        }

        public override Task Initialize()
        {
            // IsLoading is raised before the background work starts. Initialize returns a
            // completed task at once, so the view can show the loading state while the list fills.
            IsLoading = true;
            RunInBackground(async () =>
            {
                await InitializeJourneyPlanTaskListAsync(CurrentSupplier, false);
                // IsLoading is cleared only after the task list load has been awaited.
                IsLoading = false;
            });
            return Task.CompletedTask;
        }
    }
}
