/*
 * Loads journey plans for a supplier from the remote fetch service, caches them and their related
 * data in the local database under the supplier's subdomain, and turns them into tasks for a
 * selected customer. FetchAndCacheJourneyPlanTasksAndRulesAsync is the only method that writes the
 * cache, and GetJourneyPlanAsync runs it before filtering. GetJourneyPlan and GetAdhocTasks read
 * only what is already cached. Customer matching goes through the two IsCustomerDetailsValid
 * overloads, where any one matching attribute is enough. Building ad hoc tasks prunes task rules
 * in place on the cached plan objects.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Models.Laravel;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Alvevo.Arclight.Base.Core.Repositories
{
    public class JourneyPlanRepository : IJourneyPlanRepository
    {
	    /// <summary>
	    /// Wraps the remote fetch so that it only runs when the cooldown service invokes the
	    /// callback for a given key.
	    /// </summary>
	    private readonly ICooldownService _cooldown;
	    private readonly IDatabaseService _database;
	    private readonly IFetchService _fetchService;
	    private readonly IJourneyPlanService _journeyPlanService;
	    private readonly ISessionService _sessionService;
	    private readonly ISettingsService _settings;

	    private readonly ITaskRepository _taskRepository;
	    private readonly IProductRepository _productRepository;
	    private readonly IUserRepository _userRepository;
	    private readonly ITripRepository _tripRepository;
	    private readonly IOrderRepository _orderRepository;

	  
	    public JourneyPlanRepository(
		    ICooldownService cooldownService,
		    IDatabaseService databaseService,
		    IFetchService fetchService,
		    IJourneyPlanService journeyPlanService,
		    ISessionService sessionService,
		    ISettingsService settingsService,

		    ITaskRepository taskRepository,
		    IProductRepository productRepository,
		    IUserRepository userRepository,
		    ITripRepository tripRepository,
		    IOrderRepository orderRepository)
	    {
		    _cooldown = cooldownService;
		    _database = databaseService;
		    _fetchService = fetchService;
		    _journeyPlanService = journeyPlanService;
		    _sessionService = sessionService;
		    _settings = settingsService;
		    
		    _taskRepository = taskRepository;
		    _productRepository = productRepository;
		    _userRepository = userRepository;
		    _tripRepository = tripRepository;
		    _orderRepository = orderRepository;
	    }

        /// <summary>
        /// Returns journey plans for the user and dates, refreshing the cache from the fetch
        /// service only when online and when the cooldown runs the callback; otherwise it returns
        /// the cached plans for the subdomain.
        /// </summary>
        public async Task<IList<LvJourneyPlan>> FetchAndCacheJourneyPlanTasksAndRulesAsync(Supplier supplier, int currentUserId, IList<DateTime> dates, bool isForced = false)
        {
	        var journeyPlans = new List<LvJourneyPlan>();
	        var fetchedData = new LvJourneyPlanList();
	        var isDataFetched = false;

	        // When offline there is no fetch, so the result is whatever was cached last, possibly
	        // an empty list.
	        if (!_settings.IsOnline())
	        {
		        return _database.GetAll<LvJourneyPlan>(supplier.Subdomain);
	        }

	        // The key includes the user id, so each user on a subdomain gets a separate cooldown.
	        var key = $"{supplier.Subdomain}_JourneyPlanVersion2_{currentUserId}";
	        // The number and isForced are passed straight to the cooldown service, which decides
	        // whether the callback runs; when it does not run, the cached copy is returned below.
	        await _cooldown.Run(supplier, key,  async () =>
            {
	            // Set before the awaits, so the method returns the in-memory list whenever the
	            // callback started.
	            isDataFetched = true;

	            fetchedData = await _fetchService.GetRepresentativeUsersToVisitsVersion2Async(supplier, currentUserId, dates.ToArray(), true, true, true, true, true, true);
	            // Caching below uses the annotated list, but products are read from the raw
	            // fetchedData.
	            var fetchedFromJourneyPlanList = _journeyPlanService.AnnotateJourneyPlanList(fetchedData);
	            journeyPlans.AddRange(fetchedFromJourneyPlanList.JourneyPlan);

                //Cache user to visit
	            _userRepository.CacheUserToVisitFromJp(supplier, dates, fetchedFromJourneyPlanList, currentUserId);

	            // Orders are fetched only when trips are present, and only after the trips are
	            // cached.
	            if (fetchedFromJourneyPlanList.Trips != null && fetchedFromJourneyPlanList.Trips.Any())
	            {
		            //Cache all trips
		            _tripRepository.CacheTripsFromJp(supplier, fetchedFromJourneyPlanList.Trips);

		            // A task without an order id contributes 0, so the id list can hold zeros and
		            // repeats, for example [12, 0, 12] from three tasks.
		            var orderIds = fetchedFromJourneyPlanList.Trips.SelectMany(x => x.Tasks).Select(y => y.TaskData.OrderId ?? 0).ToList();
		            //Cache all order (child transaction with statuses)
		            await _orderRepository.FetchAndCacheOrders(supplier, orderIds);
	            }

                //Cache all journeys
                _database.ReplaceAll<LvJourneyPlan>(supplier.Subdomain, journeyPlans);

                //Fetch and Cache products
                var products = fetchedData.Products;
                // Product ids are taken from the same product list that is passed alongside them.
                await _productRepository.FetchAndCacheProductsFromJpAsync(supplier, products.Select(x => x.Id), products);
            }, 30, isForced);


	        // The freshly fetched list is returned as is, rather than read back from the database
	        // just written.
	        if (isDataFetched) 
	        { 
		        return journeyPlans;
	        }

	        return _database.GetAll<LvJourneyPlan>(supplier.Subdomain);
        }

        /// <summary>
        /// Finds the cached plan for the selected customer on a date, or the first ad hoc plan,
        /// without any fetch.
        /// </summary>
        public LvJourneyPlan GetJourneyPlan(Supplier supplier, WpUser selectedCustomer, int journeyPlanId = 0, DateTime date = default, bool isAdhoc = false, bool isForced = false)
        {
	        var journeyPlanList = _database.GetAll<LvJourneyPlan>(supplier.Subdomain);
	        // A default date means today at midnight, matching the date-only lookup of users to
	        // visit.
	        date = date == DateTime.MinValue ? DateTime.Now.Date : date;

	        if (isAdhoc)
	        {
		        // Returns the first ad hoc plan whatever the customer, or null if none is cached.
		        return journeyPlanList.FirstOrDefault(i => i.IsAdhoc);
	        }

	        var usersToVisit = _userRepository.GetUsersToVisit(supplier, date);
	        // Matches only on user id through the WpUser overload, so the passed journeyPlanId is
	        // always replaced; a null selectedCustomer matches users with id 0.
	        journeyPlanId = usersToVisit.FirstOrDefault(i => IsCustomerDetailsValid(i.User, selectedCustomer, true))?.JourneyPlanId ?? 0;

	        // A missing visit yields 0 and so null. Otherwise the result is the first non ad hoc
	        // plan whose list id equals the visit's plan id.
	        return journeyPlanId == 0
		        ? null
		        : journeyPlanList.FirstOrDefault(i => !i.IsAdhoc && i.JourneyPlanListId == journeyPlanId);
        }

        /// <summary>
        /// Refreshes the cache for the current session user and today, then returns the plans that
        /// apply to the selected customer and task type.
        /// </summary>
        public async Task<IList<LvJourneyPlan>> GetJourneyPlanAsync(Supplier supplier, WpUser selectedCustomer, string taskType, bool isAdhoc = false, bool isForced = false)
        {
	        var journeyPlanList = new List<LvJourneyPlan>();
	        var journeyPlanListFetched = new List<LvJourneyPlan>();	        
	        // Holds the current time of day, so the start and end date checks below compare
	        // against now and not against midnight.
	        var customerToVisitDate = DateTime.Now;
	        var customerToVisitId = selectedCustomer?.Id ?? 0;

	        var journeyPlans = await FetchAndCacheJourneyPlanTasksAndRulesAsync(supplier, _sessionService.CurrentUser.Id, new[] { customerToVisitDate }, isForced);

	        //Filter journey plan list
	        if (isAdhoc)
		        journeyPlanListFetched.AddRange(journeyPlans.Where(i => i.IsAdhoc == isAdhoc));
	        else
		        journeyPlanListFetched.AddRange(journeyPlans.Where(i => i.IsAdhoc == isAdhoc && i.StartDate <= customerToVisitDate && i.EndDate >= customerToVisitDate));
	        
	        // No plan active now returns an empty list, not null.
	        if (journeyPlanListFetched.IsNullOrEmpty())
	        {
		        return journeyPlanList;
	        }

	        if (isAdhoc)
	        {
		        // Ad hoc plans skip the customer and task checks and are returned as fetched.
		        return journeyPlanListFetched;
	        }

	        // Reads the users to visit cached by the fetch above, not the ones returned by the
	        // user repository.
	        var usersToVisit = _database.GetAll<UserToVisit>(supplier.Subdomain);
	        UserToVisit userToVisit = new UserToVisit();
	        // The first cached visit dated today for the selected customer is used. If there is
	        // none, the result is empty.
	        userToVisit = usersToVisit.FirstOrDefault(i => i.Date == customerToVisitDate.Date && i.User?.Id == customerToVisitId);

	        // The selected customer has no visit cached for today, so no plan applies.
	        if(userToVisit == null)
	        {
		        return journeyPlanList;
	        }

	        if (userToVisit.User.Id != customerToVisitId)
	        {
		        return journeyPlanList;
	        }


	        var journeyPlanId = userToVisit.JourneyPlanId.Value;

	        //get business rule
	        foreach (var journeyPlan in journeyPlanListFetched)
	        {
		        // Each plan is kept only if one of its tasks, filtered by the journey plan service
		        // for this task type and customer, carries a rule.
		        var journeyPlanTasks = journeyPlan.JourneyPlanTask;
		        var filteredTasks = _journeyPlanService.FilterTaskRuleBasedOnTaskTypeAndCustomerDetail(journeyPlanTasks, taskType, customerToVisitId);

		        foreach (var task in filteredTasks)
		        {
			        // The plan is added once for each such task, so two qualifying tasks put the
			        // same plan in the result twice.
			        if (task.TaskRule != null) 
				        journeyPlanList.Add(journeyPlan);
		        }
	        }

	        return journeyPlanList;
        }

        /// <summary>
        /// Builds tasks from the first cached ad hoc plan's tasks for the selected customer,
        /// stamped with customer and representative ids.
        /// </summary>
        public IList<ITask> GetAdhocTasks(Supplier supplier, WpUser selectedCustomer, WpUser representative)
        {
	        var journeyPlans = _database.GetAll<LvJourneyPlan>(supplier.Subdomain);

	        var tasks = new List<ITask>();

	        var journeyPlanAdhocList = journeyPlans.FirstOrDefault(x => x.IsAdhoc);
	        // With no cached ad hoc plan there are no tasks.
	        if (journeyPlanAdhocList == null) return tasks;
	        
	        var productCheckItemViewModels = new List<ProductCheckItemViewModel>();

	        foreach (var journeyPlanAdhocTask in journeyPlanAdhocList.JourneyPlanTask)
	        {	           
		        // Task types not listed here produce no task.
		        switch (journeyPlanAdhocTask.Type)
		        {
		        case "planogram":
			        // Narrows this task's rules in place to those naming a matching customer
			        // before the task is built.
			        RebuildRulesInTaskRules(journeyPlanAdhocTask, selectedCustomer);
			        var planogramTask = new PlanogramTask
			        {
				        TaskRuleId = journeyPlanAdhocTask.TaskRuleId ?? 0,
				        JourneyPlans = new List<LvJourneyPlan>(),
				        TaskType = journeyPlanAdhocTask.Type,
				        TaskLabel = journeyPlanAdhocTask.Name
			        };

			        // Only planogram tasks carry the ad hoc plan itself.
			        planogramTask.JourneyPlans.AddRange(new List<LvJourneyPlan> { journeyPlanAdhocList });

			        tasks.Add(planogramTask);
			        break;
		        case "promo_compliance":
			        RebuildRulesInTaskRules(journeyPlanAdhocTask, selectedCustomer);
			        tasks.Add(new PromoComplianceTask
			        {
				        TaskRuleId = journeyPlanAdhocTask.TaskRuleId ?? 0,
				        TaskType = journeyPlanAdhocTask.Type,
				        TaskLabel = journeyPlanAdhocTask.Name
			        });
			        break;
		        case "question":
			        RebuildRulesInTaskRules(journeyPlanAdhocTask, selectedCustomer);
			        tasks.Add(new QuestionTask
			        {
				        TaskRuleId = journeyPlanAdhocTask.TaskRuleId ?? 0,
				        TaskType = journeyPlanAdhocTask.Type,
				        TaskLabel = journeyPlanAdhocTask.Name
			        });
			        break;
		        case "price_check":
			        // Each product-based case assigns a new list, so tasks never share one; an
			        // empty list means no rule matched and no task is added.
			        productCheckItemViewModels = GetProductCheckItemViewModel(journeyPlanAdhocTask, selectedCustomer);
			        if (!productCheckItemViewModels.Any()) break;
			        tasks.Add(new CompetitorPricingTask
			        {
				        TaskRuleId = journeyPlanAdhocTask.TaskRuleId ?? 0,
				        ProductCheckItemViewModels = productCheckItemViewModels,
				        TaskType = journeyPlanAdhocTask.Type,
				        TaskLabel = journeyPlanAdhocTask.Name
			        });
			        break;
		        case "share_of_shelf_advanced":
			        productCheckItemViewModels = GetProductCheckItemViewModel(journeyPlanAdhocTask, selectedCustomer);
			        if (!productCheckItemViewModels.Any()) break;
			        tasks.Add(new ShareOfShelfTask
			        {
				        TaskRuleId = journeyPlanAdhocTask.TaskRuleId ?? 0,
				        ProductCheckItemViewModels = productCheckItemViewModels,
				        TaskType = journeyPlanAdhocTask.Type,
				        TaskLabel = journeyPlanAdhocTask.Name
			        });
			        break;
		        case "stock_count_advanced":
			        productCheckItemViewModels = GetProductCheckItemViewModel(journeyPlanAdhocTask, selectedCustomer);
			        if (productCheckItemViewModels.Any())
			        {
				        tasks.Add(new StockCountAdvancedTask
				        {
					        TaskRuleId = journeyPlanAdhocTask.TaskRuleId ?? 0,
					        ProductCheckItemViewModels = productCheckItemViewModels,
					        TaskType = journeyPlanAdhocTask.Type,
					        TaskLabel = journeyPlanAdhocTask.Name
				        });
			        }
			        break;
		        }
	        }

	        // Dereferences both users, so they must be non-null whenever any task was created.
	        tasks.ForEach(task =>
	        {
		        task.VisiteeId = selectedCustomer.Id;
		        task.VisitorId = representative.Id;
	        });

	        return tasks;
        }

        /// <summary>
        /// Check customer's chain, channel, region, classification, tier and id are match if match return true
        /// </summary>
        public bool IsCustomerDetailsValid(LvCustomer lvCustomer, WpUser selectedCustomer, bool isCheckCustomerOnly = false)
        {  
	        // A null selectedCustomer gives id 0 and empty attributes, and empty attributes never
	        // match, so only CustomerId 0 could match.
	        var id = selectedCustomer?.Id ?? 0;
	        var chain = selectedCustomer?.Chain ?? string.Empty;
	        var channel = selectedCustomer?.Channel ?? string.Empty;
	        var classification = selectedCustomer?.Classification ?? string.Empty;
	        var region = selectedCustomer?.Region ?? string.Empty;
	        var priceTags = selectedCustomer?.PriceTags ?? new List<String>();

	        var idValid = lvCustomer.CustomerId == id;

	        if (isCheckCustomerOnly)
		        return idValid;

	        // The rule's field must contain the customer's value as a substring; for example,
	        // chain "Mart" matches a rule chain of "SuperMart".
	        var chainIsValid = !string.IsNullOrEmpty(chain) && lvCustomer.CustomerChain?.Contains(chain) == true;
	        var channelIsValid = !string.IsNullOrEmpty(channel) && lvCustomer.CustomerChannel?.Contains(channel) == true;
	        var classificationIsValid = !string.IsNullOrEmpty(classification) && lvCustomer.CustomerClassification?.Contains(classification) == true;
	        var regionValid = !string.IsNullOrEmpty(region) && lvCustomer.CustomerRegion?.Contains(region) == true;
	        var tierIsValid = false;

	        // Tier reverses the direction: a selected price tag must contain the rule's tier, so
	        // tag "Gold Plus" matches tier "Gold".
	        if (lvCustomer.CustomerTier != null && !priceTags.IsNullOrEmpty())
		        tierIsValid = priceTags?.Any(i => i.Contains(lvCustomer.CustomerTier)) == true;

			// Any single matching attribute is enough.
			return idValid || chainIsValid || channelIsValid || classificationIsValid || regionValid || tierIsValid;
        }

        /// <summary>
        /// Returns the first rule customer that matches, scanning rules and their customers in
        /// order, or null if none do.
        /// </summary>
        public LvCustomer GetTaskRuleBasedOnCustomerDetails(LvTaskRule taskRule, WpUser selectedCustomer)
        {
            foreach (var selectedRule in taskRule.Rules)
            {
	            foreach (var selectedCustomerFromRule in selectedRule.Customers)
	            {
		            if (IsCustomerDetailsValid(selectedCustomerFromRule, selectedCustomer))
		            {
			            return selectedCustomerFromRule;
		            }
	            }
            }

            return null;
        }

        /// <summary>
        /// Same matching as the public overload, but against a WpUser; the tier check compares
        /// price tag lists on both sides.
        /// </summary>
        private bool IsCustomerDetailsValid(WpUser wpCustomer, WpUser selectedCustomer, bool isCheckCustomerOnly = false)
        {
	        var id = selectedCustomer?.Id ?? 0;
	        var chain = selectedCustomer?.Chain ?? string.Empty;
	        var channel = selectedCustomer?.Channel ?? string.Empty;
	        var classification = selectedCustomer?.Classification ?? string.Empty;
	        var region = selectedCustomer?.Region ?? string.Empty;
	        var priceTags = selectedCustomer?.PriceTags ?? new List<String>();

	        var idValid = wpCustomer.Id == id;

	        if (isCheckCustomerOnly)
		        return idValid;

	        var chainValid = !string.IsNullOrEmpty(chain) && wpCustomer.Chain?.Contains(chain) == true;
	        var channelValid = !string.IsNullOrEmpty(channel) && wpCustomer.Channel?.Contains(channel) == true;
	        var classificationValid = !string.IsNullOrEmpty(classification) && wpCustomer.Classification?.Contains(classification) == true;
	        var regionValid = !string.IsNullOrEmpty(region) && wpCustomer.Region?.Contains(region) == true;
	        var tierInValid = false;

	        // Stops at the first of the candidate's tags found inside any selected tag.
	        if (!wpCustomer.PriceTags.IsNullOrEmpty() && !priceTags.IsNullOrEmpty())
	        {
		        foreach (var priceTag in wpCustomer.PriceTags)
		        {
			        tierInValid = priceTags?.Any(i => i.Contains(priceTag)) == true;

                    if (tierInValid)
				        break;
		        }
	        }

	        return idValid || chainValid || channelValid || classificationValid || regionValid || tierInValid;
        }

        /// <summary>
        /// Yields at most one view model per rule, built from the rule's first matching customer;
        /// for example, three rules with matches in the first and third give two entries.
        /// </summary>
        private List<ProductCheckItemViewModel> GetProductCheckItemViewModel(LvTaskFromJourneyPlan journeyPlanTask, WpUser selectedCustomer)
        {
	        var productCheckItemViewModels = new List<ProductCheckItemViewModel>();

	        // A task without a rule or without rules yields an empty list, so the caller skips the
	        // task.
	        if (journeyPlanTask.TaskRule == null || journeyPlanTask.TaskRule.Rules.IsNullOrEmpty())
		        return productCheckItemViewModels;

	        journeyPlanTask.TaskRule.Rules.ForEach(rule =>
	        {
                foreach (var customer in rule.Customers)
                {
                    if (this.IsCustomerDetailsValid(customer, selectedCustomer) == true)
                    {
                        var productCheckItemViewModel =
                            new ProductCheckItemViewModel(rule, journeyPlanTask.TaskRule.TaskRuleId)
                            {
                                IsEnable = customer.Data?.IsEnable ?? false,
                                ReferencePrice = customer.Data?.ReferencePrice ?? 0
                            };

                        productCheckItemViewModels.Add(productCheckItemViewModel);
                        // Later customers in the same rule are ignored once one has matched.
                        break;
                    }
                }
	        });

	        return productCheckItemViewModels;
        }

        /// <summary>
        /// Accepts Adhoc tasks objets and removes the Rules object and its child using the provided customer object
        /// </summary>
        private void RebuildRulesInTaskRules(LvTaskFromJourneyPlan journeyPlanTask, WpUser selectedCustomer)
        {
	        // The kept rules go into a separate list because the list being enumerated cannot be
	        // changed during ForEach.
	        var rebuildRule = new List<LvRule>();
	        var rules = journeyPlanTask.TaskRule.Rules;

	        rules.ForEach(rule =>
	        {
                foreach (var customer in rule.Customers)
                {
                    if (this.IsCustomerDetailsValid(customer, selectedCustomer) == true)
                    {
                        rebuildRule.Add(rule);
                        break;
                    }
                }
	        });

	        // Replacing the contents, rather than the list itself, changes the task rule that
	        // callers hold; if no rule matches, it is left empty.
	        rules.Clear();
	        rules.AddRange(rebuildRule);
        }
    }
}
