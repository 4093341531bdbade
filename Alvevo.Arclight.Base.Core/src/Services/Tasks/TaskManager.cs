/*
 * Coordinates visit tasks from the moment they are listed to the moment they are uploaded.
 * GetTasks picks task configurations from the journey plan, the plan version and any trip. It
 * turns them into concrete tasks for one day and keeps those whose executor agrees. Each task type
 * names its executor through a TaskExecutorAttribute, and GetTaskExecutor builds that executor
 * anew on each call. PerformAsync runs a task, commits it locally and queues it as pending.
 * TryPlacePendingTaskAsync later pushes a pending task to the cloud and, on failure, undoes the
 * local commit. Changes are announced to the UI through MessagingCenter.
 */
namespace Alvevo.Arclight.Base.Core.Services.Tasks;

using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Exceptions;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.Tasks.Attributes;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.SharedLibrary.ExtensionMethods;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

public class TaskManager : ITaskManager
{
	private readonly IAppCenterService _appCenter;
	private readonly IUserRepository _userRepository;
	private readonly ITaskRepository _taskRepository;
	private readonly ISessionService _session;
	private readonly IAppConfigurationService _config;
	private readonly IAnalyticsService _analytics;
	private readonly ISettingsService _settings;
	private readonly IJourneyPlanRepository _journeyPlanRepository;
	private readonly ITripService _tripService;

	public TaskManager(
		IAppCenterService appCenter,
		IUserRepository userRepository,
		ITaskRepository taskRepository,
		ISessionService session,
		IAppConfigurationService config,
		IAnalyticsService analytics,
		ISettingsService settings,
		IJourneyPlanRepository journeyPlanRepository,
		ITripService tripService
	)
	{
		_appCenter = appCenter;
		_userRepository = userRepository;
		_taskRepository = taskRepository;
		_session = session;
		_config = config;
		_analytics = analytics;
		_settings = settings;
		_journeyPlanRepository = journeyPlanRepository;
		_tripService = tripService;
	}

	/// <summary>
	/// Joins the executor's success text and the uploading text with a space.
	/// </summary>
	public string GetSuccessfulMessage(ITask task) => $"{ this.GetTaskExecutor(task).SuccessfulMessage } { AppResource.Uploading }";

	public IList<ITask> GetTasks(DateTime scheduledDate, WpUser visitee, WpUser visitor, int journeyPlanId = 0, LvTrip trip = null, bool isAdhoc = false)
	{
		var isJPVersion2 = _settings.CloudSettings.SettingsJourneyPlan.Version2;

		var tasks = new List<ITask>();

		var isJourneyPlanAvailable = _taskRepository.HasJourneyPlan();
		_taskRepository.IsEnableTasksNonscheduledCustomers();
		// A visit counts as scheduled only when a journey plan exists and the repository says this
		// visitee is due on this date, for the trip when one is given.
		var isScheduledVisit = isJourneyPlanAvailable && _userRepository.ShouldUserBeVisited(_session.Supplier, scheduledDate, visitee.Id, trip?.Id);

		if (isScheduledVisit) // this only applies to scheduled customer to avoid multiple visit recorded for the same day and customer
		{
			// For a scheduled visit the caller's journeyPlanId is replaced by the plan id of the
			// first matching visitee. It becomes 0 when none is found.
			journeyPlanId = _userRepository.GetUsersToVisit(_session.Supplier, scheduledDate)
				.FirstOrDefault(i => i.User.Id == visitee.Id)
				?.JourneyPlanId ?? 0;
		}

		// Only version 2 journey plans load a plan object. Version 1 passes null for it further
		// down.
		var jp = isJPVersion2
			? _journeyPlanRepository.GetJourneyPlan(_session.Supplier, visitee, journeyPlanId, scheduledDate, isAdhoc, false)
			: null;

		var taskConfigurations = isJPVersion2
			? _taskRepository.GetAvailableEnabledTaskForLvJourneyPlan(_session.Supplier, jp, journeyPlanId, default, false, false)
			: _taskRepository.GetAvailableEnabledTask();

		// When trips are enabled and a trip is given, the trip's task configurations replace any
		// others. An existing list is cleared and refilled in place.
		if ((_settings.CloudSettings?.Site?.Trip?.Enabled ?? false) && trip is not null)
		{
			var tripTaskConfigurations = _taskRepository.GenerateAvailableEnabledTaskForTrip(trip, visitee.Id);

			if (taskConfigurations is null)
			{
				taskConfigurations = tripTaskConfigurations;
			}
			else
			{
				(taskConfigurations as List<WpCloudSettingTasks>).Clear();
				(taskConfigurations as List<WpCloudSettingTasks>).AddRange(tripTaskConfigurations);
			}
		}

		if (taskConfigurations is not null && taskConfigurations.Any())
		{
			// Ends one second before the next day, so a midnight scheduledDate covers that whole
			// day up to 23:59:59.
			var endOfDay = scheduledDate.AddDays(1).AddSeconds(-1);
			var customerTasks = _taskRepository.ConvertToConcreteTask(taskConfigurations, _session.Supplier, _session.CurrentUser, visitee, isScheduledVisit, fromTimestamp: scheduledDate, endOfDay, jp, trip);

			// Version 2 lets the executor decide from the task itself, while version 1 asks the
			// executor without it.
			if (isJPVersion2)
			{
				foreach (var task in customerTasks)
				{
					if (ShouldPerformTaskAdvanced(task))
					{
						tasks.Add(task);
					}
				}
			}
			else
			{
				foreach (var task in customerTasks)
				{
					if (ShouldPerformTask(task))
					{
						tasks.Add(task);
					}
				}
			}
		}

		if (tasks.Count == 0)
		{
			return tasks;
		}

		// Stamps every kept task with the date, the visitee and visitor ids, and the visitee user.
		tasks.ForEach((task) =>
		{
			task.ScheduledDate = scheduledDate;
			task.VisiteeId = visitee.Id;
			task.VisitorId = visitor.Id;
			task.VisiteeUser = visitee;
		});

		return tasks;
	}

	public void Initialize(ITask task)
	{
		var executor = this.GetTaskExecutor(task);

		task.TaskLabel = executor.GetTaskName();
	}

	private bool ShouldPerformTask(ITask task) => this.GetTaskExecutor(task).ShouldPerformTask();
	private bool ShouldPerformTaskAdvanced(ITask task) => this.GetTaskExecutor(task).ShouldPerformTask(task);

	public bool CanPerformTask(ITask task) => this.GetTaskExecutor(task).CanPerformTask(task);

	public bool IsCompleted(ITask task) => this.GetTaskExecutor(task).IsCompleted(task);

	public bool IsPendingUpload(ITask task) => this.GetTaskExecutor(task).IsPendingUpload(task);

	/// <summary>
	/// If the executor returns false, the user cancelled; nothing is saved and a failed result
	/// carries a UserCanceledException. Otherwise the task is committed locally first, so task
	/// history shows it before upload.
	/// </summary>
	public async Task<TransactionResult<ITask>> PerformAsync(ITask task)
	{
		var taskExecutor = this.GetTaskExecutor(task);

		if (!await taskExecutor.PerformAsync(task))
		{
			return TransactionResult<ITask>.GetFailedTransactionResult(new UserCanceledException());
		}

		taskExecutor.CommitToLocalDatabase(task);
		MessagingCenter.Send<object>(this, "UpdateTaskHistoryPageUi");

		AnalyticsServiceUtil.TrackPendingTask(_analytics, task);

		// JPv2 trip deliveries are reported through the trip service and are not added to the
		// pending-task queue.
		if (task is DeliveryTask deliveryTask && deliveryTask.IsFromJpV2Trip)	// send pending visit task separately for JPV2 trip customer delivery task
		{
			_tripService.SendPendingTripTaskAttemptedEvent(task, null, true);
			return TransactionResult<ITask>.GetSuccessfulTransactionResult(task);
		}

		var supplier = _session.Supplier;
		// Stores a display name on the task so pending lists can show it without loading the user.
		PopulateOfflineableInformation(supplier, task);
		_taskRepository.InsertPendingTask(supplier, task as BaseTask);

		return TransactionResult<ITask>.GetSuccessfulTransactionResult(task);
	}

	public void PopulateOfflineableInformation(Supplier supplier, ITask task)
	{
		var visiteeUser = _userRepository.GetUser(supplier, task.VisiteeId);

		var displayDetails = visiteeUser?.GetCompanyName();
		// Uses the company name and falls back to the full name when that is blank. The result is
		// null when the user is not found.
		displayDetails = string.IsNullOrWhiteSpace(displayDetails) ? visiteeUser?.GetFullName() : displayDetails;
		task.OfflineableDisplayDetails = displayDetails;
	}

	public async Task<bool> TryPlacePendingTaskAsync(Supplier supplier, BaseTask task)
	{
		// Captured before the cloud attempt, so a retry of a previously failed task can be
		// recognised after it succeeds.
		var isFailedTask = task.IsSubmissionFailed;
		var transactionResult = await this.CommitToCloudAsync(task);
		var taskExecutor = this.GetTaskExecutor(task);

		if (transactionResult.IsSuccessful)
		{
			AnalyticsServiceUtil.TrackPerformedTask(_analytics, task);
			_taskRepository.RemovePendingTask(supplier, task);

			// A failed submission had its local commit undone, so a successful retry commits it
			// again before marking it submitted.
			if (isFailedTask)
			{
				taskExecutor.CommitToLocalDatabase(task);
				MessagingCenter.Send<object>(this, "UpdateTaskHistoryPageUi");
			}
			taskExecutor.MarkTaskAsSubmitted(task);
			MessagingCenter.Send<object>(this, "UpdateTaskHistoryPageUi");
			MessagingCenter.Send<object, ITask>(this, "PendingTaskSubmittedToCloud", task);
			return true;
		}

		// Failure bookkeeping runs only when the result reports IsFailed. The method returns false
		// for any unsuccessful result. The task stays pending, marked failed with the exception
		// message, and its local commit is rolled back.
		if (transactionResult.IsFailed)
		{
			var failureReason = transactionResult.Exception.Message;
			AnalyticsServiceUtil.TrackFailedTask(_analytics, task, transactionResult.Exception.ToString());
			_taskRepository.MarkPendingTaskAsFailed(supplier, task, failureReason);
			taskExecutor.UncommitFromLocalDatabase(task);
			MessagingCenter.Send<object>(this, "UpdateTaskHistoryPageUi");
			MessagingCenter.Send<object, ITask>(this, "PendingTaskFailedToBeSubmittedToCloud", task);
		}

		return false;
	}

	public IList<BaseTask> GetPendingTasks(Supplier supplier)
	{
		return _taskRepository.GetPendingTasks(supplier);
	}

	/// <summary>
	/// Turns every exception into a result so that callers never see a throw. Exceptions that
	/// IsWebException matches are caught first and map to the internet-failure result; all others
	/// become a plain failure.
	/// </summary>
	private async Task<TransactionResult<ITask>> CommitToCloudAsync(ITask task)
	{
		var taskExecutor = this.GetTaskExecutor(task);

		try
		{
			await taskExecutor.CommitToCloudAsync(task);
			return TransactionResult<ITask>.GetSuccessfulTransactionResult(task);
		}
		catch (Exception e) when (e.IsWebException())
		{
			return TransactionResult<ITask>.GetFailedDueToInternetTransactionResult(e);
		}
		catch (Exception e)
		{
			return TransactionResult<ITask>.GetFailedTransactionResult(e);
		}
	}

	public ITaskExecutor GetTaskExecutor(ITask task)
	{
		// Reads the attribute from the task's runtime type only, without inheritance. An attribute
		// placed on a base task class is therefore not found.
		var taskExecutorAttribute = (TaskExecutorAttribute)task.GetType().GetCustomAttributes(typeof(TaskExecutorAttribute), false).FirstOrDefault();

		if (taskExecutorAttribute == null)
		{
			throw new InvalidOperationException($"`{task.GetType()}` does not have a `{nameof(TaskExecutorAttribute)}`.");
		}

		// MvvmCross constructs a new executor each time and resolves its constructor dependencies.
		// Executors keep no state between calls through this manager.
		return (ITaskExecutor)Mvx.IoCProvider.IoCConstruct(taskExecutorAttribute.Type);
	}
}
