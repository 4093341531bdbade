/*
 * Builds a list of journey-plan task items for one task type and task id, lets the user open each
 * item in a planogram or promo-compliance page, and gathers the answers.
 * InitializeJourneyPlanTaskListAsync fills JourneyPlanTaskList from the navigation parameter.
 * SelectTaskItemAsync snapshots the tapped item's questions into TaskQuestionWithAnswerBeforeSaved
 * before navigating. It then writes either the returned answers or that snapshot back through
 * FillInAnswerBackIntoQuestion. ConfirmAsync closes the page with the whole list as its result,
 * and OnBack asks before leaving. The snapshot list is shared and reused on each tap, so it only
 * holds the questions of the most recently opened item.
 */
using Acr.UserDialogs;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Questions;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using DynamicData;
using Force.DeepCloner;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Syncfusion.ListView.XForms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
	/// <summary>
	/// The page opens with a JourneyPlanTaskListParameter and, through ConfirmAsync, closes with
	/// the task item list as its result.
	/// </summary>
	public abstract class BaseTaskListViewModel : BaseViewModel<JourneyPlanTaskListParameter, IList<JourneyPlanTaskListItemViewModel>>
	{
		private readonly ITaskRepository _taskRepository;
		private readonly IJourneyPlanRepository _journeyPlanRepository;
		private readonly IUserDialogs _dialogs;

		private List<LvJourneyPlan> journeyPlans = new List<LvJourneyPlan>();
		/// <summary>
		/// Holds copies of the tapped item's questions, made with the LvTaskQuestion copy
		/// constructor, so answers can be restored when the task page returns nothing.
		/// </summary>
		private List<LvTaskQuestion> taskQuestionWithAnswerBeforeSaved = new List<LvTaskQuestion>();
		private ObservableCollection<JourneyPlanTaskListItemViewModel> journeyPlanTaskList = new ObservableCollection<JourneyPlanTaskListItemViewModel>();

		public BaseTaskListViewModel(ITaskRepository taskRepository,
								  IJourneyPlanRepository journeyPlanRepository,
								  IUserDialogs userDialogs)
		{
			_taskRepository = taskRepository;
			_journeyPlanRepository = journeyPlanRepository;
			_dialogs = userDialogs;
		}

		/// <summary>
		/// Only Title guards against a missing parameter; the other parameter-backed properties
		/// dereference InitialParameter directly, so it must be set before they are read.
		/// </summary>
		public override string Title => InitialParameter?.Title ?? string.Empty;

		public string TaskType => InitialParameter.TaskType;

		public bool IsPartOfJourneyPlan => InitialParameter.IsPartOfJourneyPlan;

		public bool IsAdhoc => InitialParameter.IsAdhoc;

		public int VisiteeId => InitialParameter.VisiteeId;

		public int VisitorId => InitialParameter.VisitorId;

		public int JourneyPlanId => InitialParameter.JourneyPlanId;

		public int JourneyPlanTaskId => InitialParameter.JourneyPlanTaskId;

		public List<LvJourneyPlan> JourneyPlans
		{
			get => journeyPlans;
			set
			{
				if (Equals(JourneyPlans, value))
					return;

				journeyPlans = value;
				RaisePropertyChanged(() => JourneyPlans);
			}
		}

		public List<LvTaskQuestion> TaskQuestionWithAnswerBeforeSaved
		{
			get => taskQuestionWithAnswerBeforeSaved;
			set
			{
				if (Equals(TaskQuestionWithAnswerBeforeSaved, value))
					return;

				taskQuestionWithAnswerBeforeSaved = value;
				RaisePropertyChanged(() => TaskQuestionWithAnswerBeforeSaved);
			}
		}


		public ObservableCollection<JourneyPlanTaskListItemViewModel> JourneyPlanTaskList
		{
			get => journeyPlanTaskList;
			set
			{
				if (Equals(JourneyPlanTaskList, value))
					return;

				journeyPlanTaskList = value;
				RaisePropertyChanged(() => JourneyPlanTaskList);
			}
		}

		/// <summary>
		/// Each read of these command properties creates a new Command instance.
		/// </summary>
		public ICommand RefreshCommand => new Command(async () => await RefreshCommandFunctionAsync());

		public ICommand SelectTaskItemCommand => new Command<ItemTappedEventArgs>(async item => await SelectTaskItemAsync(item));

		public ICommand ConfirmCommand => new Command(async () => await ConfirmAsync());

		/// <summary>
		/// The work is synchronous and returns a completed task. Without isForced, new items are
		/// appended to whatever the list already holds, so a repeated call duplicates entries.
		/// </summary>
		public Task InitializeJourneyPlanTaskListAsync(Supplier supplier, bool isForced = false)
		{
			var journeyPlans = InitialParameter.JourneyPlans;
			var selectedCustomer = InitialParameter.SelectedCustomer;

			if (isForced)
				JourneyPlanTaskList.Clear();

			#region Get journey plans list
			foreach (var journeyPlan in journeyPlans)
			{
				foreach (var task in journeyPlan.JourneyPlanTask)
				{
					// A task is kept only when its Type contains TaskType as a substring and its
					// Id equals JourneyPlanTaskId.
					if (!task.Type.Contains(TaskType) || task.Id != JourneyPlanTaskId)
						continue;

					foreach (var taskRule in task.TaskRule.Rules)
					{
						foreach (var customer in taskRule.Customers)
						{
							// Only the first customer in a rule that passes this check produces an
							// item, because of the break below; with customers A, B and C where
							// only B and C pass, one item is made for B.
							if (!_journeyPlanRepository.IsCustomerDetailsValid(customer, selectedCustomer, false))
								continue;

							// The task is deep-cloned, so answers edited on this item change its
							// own copy and not the task in InitialParameter. TaskPercentage starts
							// at 0 and becomes 100 once answers come back.
							var item = new JourneyPlanTaskListItemViewModel
							{
								TaskName = taskRule.Name,
								TaskRuleName = taskRule.Name,
								TaskPercentage = 0,
								TaskFromJourneyPlan = task.DeepClone(),
								JourneyPlanTaskRule = task.TaskRule,
								TaskRuleCustomer = customer,
								IsPartOfJourneyPlan = IsPartOfJourneyPlan,
								IsAdhoc = IsAdhoc,
								VisiteeId = VisiteeId,
								VisitorId = VisitorId,
								SelectedCustomer = selectedCustomer

							};
							JourneyPlanTaskList.Add(item);

							break;
						}
					}
				}
			}
			#endregion

			return Task.CompletedTask;
		}

		/// <summary>
		/// Questions are matched by Sequence, first match wins. With no match or a null answer
		/// list, an empty LvTaskQuestion is used, which overwrites text answers with its default.
		/// Question types other than attachment, text and select are left unchanged.
		/// </summary>
		public void FillInAnswerBackIntoQuestion(IList<LvTaskQuestion> taskQuestions, IList<LvTaskQuestion> taskQuestionsWithAnswers, bool isUpdating = true)
		{
			foreach (var question in taskQuestions)
			{
				var questionType = question.Type;
				var questionWithAnswer = taskQuestionsWithAnswers?.FirstOrDefault(i => i.Sequence == question.Sequence) ?? new LvTaskQuestion();

				switch (questionType)
				{
					case "attachment":
						// When updating, the answer's current attachments are taken. When
						// restoring, a new collection is built from PreviousMediaAttachmentSaved.
						question.MediaAttachmentModel.MediaAttachment = (isUpdating) ? questionWithAnswer.MediaAttachmentModel.MediaAttachment
																			: questionWithAnswer.MediaAttachmentModel.PreviousMediaAttachmentSaved.ToObservableCollection();
						break;
					case "text":
						question.AnswerText = questionWithAnswer.AnswerText;
						break;
					case "select":
						// If the answer has no choice, the choice is cleared. If the question has
						// no choice yet, the answer's choice is taken. Otherwise the Option is
						// copied into the existing option object, and the reference is not replaced.
						if (questionWithAnswer.SelectedDropdownOption is null)
							question.SelectedDropdownOption = null;
						else if (question.SelectedDropdownOption is LvTaskQuestionOption questionOption && questionWithAnswer.SelectedDropdownOption is LvTaskQuestionOption questionWithAnswerOption)
							questionOption.Option = questionWithAnswerOption.Option;
						else
							question.SelectedDropdownOption = questionWithAnswer.SelectedDropdownOption;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// The existing list instance is cleared and refilled, so no PropertyChanged is raised for
		/// TaskQuestionWithAnswerBeforeSaved.
		/// </summary>
		public void SetTaskQuestionWithAnswerBeforeSaved(IList<LvTaskQuestion> taskQuestions)
		{
			TaskQuestionWithAnswerBeforeSaved.Clear();

			foreach (var question in taskQuestions)
			{
				TaskQuestionWithAnswerBeforeSaved.Add(new LvTaskQuestion(question));
			}
		}

		/// <summary>
		/// Returns true at once, before the dialog is answered; the page is closed only if the user
		/// confirms.
		/// </summary>
		public override bool OnBack()
		{
			RunInForeground(async () =>
			{
				if (!await Dialog.ConfirmAsync(AppResource.ChangesNotSavedWarningMessage, AppResource.LeavePageWarningMessage))
					return;

				await Navigation.Close(this);
			});
			return true;
		}

		#region Command Function

		/// <summary>
		/// A refresh requested while loading only resets IsRefreshing, so the refresh indicator
		/// stops without reloading.
		/// </summary>
		public async Task RefreshCommandFunctionAsync()
		{
			// Invalid to refresh during loading
			if (IsLoading)
			{
				IsRefreshing = false;
				return;
			}
			IsLoading = IsRefreshing = true;

			// isForced is true here, so the list is cleared and rebuilt instead of appended to.
			await InitializeJourneyPlanTaskListAsync(CurrentSupplier, true);

			IsLoading = IsRefreshing = false;
		}

		private async Task SelectTaskItemAsync(ItemTappedEventArgs item)
		{
			await EnsureOneButtonPressedAsync(async () =>
			{
				// Taps made while a refresh is loading are ignored.
				if (IsLoading)
					return;

				if (item.ItemData is JourneyPlanTaskListItemViewModel selectedItem)
				{
					var type = selectedItem.TaskFromJourneyPlan.Type;
					var taskQuestions = new List<LvTaskQuestion>();
					// Types containing "planogram" open PlanogramViewModel and every other type
					// opens PromoComplianceViewModel. Both branches snapshot the questions first.
					if (type.Contains("planogram"))
					{
						SetTaskQuestionWithAnswerBeforeSaved(selectedItem.TaskFromJourneyPlan.Question);
						var updatedTaskQuestions = await Navigation.Navigate<PlanogramViewModel, JourneyPlanTaskListItemViewModel, IList<LvTaskQuestion>>(selectedItem);
						if (!updatedTaskQuestions.IsNullOrEmpty())
							taskQuestions.AddRange(updatedTaskQuestions);
					}
					else
					{
						SetTaskQuestionWithAnswerBeforeSaved(selectedItem.TaskFromJourneyPlan.Question);
						var updatedTaskQuestions = await Navigation.Navigate<PromoComplianceViewModel, JourneyPlanTaskListItemViewModel, IList<LvTaskQuestion>>(selectedItem);
						if (!updatedTaskQuestions.IsNullOrEmpty())
							taskQuestions.AddRange(updatedTaskQuestions);
					}

					// A null or empty result restores the snapshot with isUpdating false, so
					// attachments come back from PreviousMediaAttachmentSaved. Any returned
					// answers are applied and mark the item 100 percent.
					if (taskQuestions.IsNullOrEmpty())
					{
						FillInAnswerBackIntoQuestion(selectedItem.TaskFromJourneyPlan.Question, TaskQuestionWithAnswerBeforeSaved, false);
					}
					else
					{
						FillInAnswerBackIntoQuestion(selectedItem.TaskFromJourneyPlan.Question, taskQuestions);
						selectedItem.TaskPercentage = 100;
					}
				}
			});
		}

		/// <summary>
		/// Closing returns the current JourneyPlanTaskList instance, with the answers filled in, as
		/// the page result.
		/// </summary>
		public async Task ConfirmAsync()
		{
			if (!await Dialog.ConfirmAsync(AppResource.AreYouSureYouWantToSaveYourChanges, AppResource.Confirm))
				return;

			await Navigation.Close(this, JourneyPlanTaskList);
		}

		#endregion
	}
}
