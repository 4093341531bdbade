/*
 * Lets the user tick, for each brand, which NND types apply, pre-ticking those already recorded in
 * a stock availability task for this visit, and returns the choices to the caller on save.
 * Initialize builds the list from cached brands, refreshes the cache, then rebuilds the list.
 * SaveAsync turns each brand item into a WpTaskDataStockAvailability holding only the ticked names
 * and closes the view with that list as its result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress.Tasks;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class ReportNndViewModel : BaseViewModel<ReportNndParameter, IList<WpTaskDataStockAvailability>>
    {
        private readonly IReportTaskRepository _reportTaskRepository;
        private readonly ITaskRepository _taskRepository;

        private bool _isBusy;
        private ObservableCollection<NndItemViewModel> _items;

        public ReportNndViewModel(
            IReportTaskRepository reportTaskRepository,
            ITaskRepository taskRepository)
        {
            _reportTaskRepository = reportTaskRepository;
            _taskRepository = taskRepository;
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;

                RaisePropertyChanged(() => IsBusy);
            }
        }

        public ObservableCollection<NndItemViewModel> Items
        {
            get => _items;
            set
            {
                // Equals on the current and new collection, so assigning the same instance again
                // raises no change notification.
                if (Equals(Items, value)) return;

                _items = value;
                RaisePropertyChanged(() => Items);
            }
        }

        public override string Title => InitialParameter?.Title ?? AppResource.ReportNnd;
        /// <summary>
        /// A new Command is created on every read of this property.
        /// </summary>
        public ICommand SaveCommand => new Command(async () => await SaveAsync());

        public override Task Initialize()
        {
            RunInBackground(async () =>
            {
                // The list is first built from whatever brands are already cached, so the user
                // sees something before the fetch finishes.
                UpdateItems();

                // The loading state is shown only when the cache gave no brands; otherwise the
                // cached list stays visible during the refresh.
                if (!Items.Any())
                    CurrentState = State.Loading;

                await _reportTaskRepository.FetchAndCacheNndBrandsAsync(Session.Supplier);

                CurrentState = State.None;

                // Rebuilding replaces Items entirely, so any ticks the user made before the fetch
                // finished are reset to the stored report values.
                UpdateItems();
            }, false, false);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Only the first history entry is read. A type is ticked only when that entry has a brand
        /// with the same slug whose Nnds list contains the type's name; any null along the way
        /// gives false. Example: brand slug "x" offers ["A","B"] and the report lists ["B"] for
        /// "x", so A is unticked and B ticked.
        /// </summary>
        private void UpdateItems()
        {
            // fetch existing stock availability report
            var report = _taskRepository.GetTaskHistory(
                Session.Supplier,
                Session.CurrentUser.Id,
                InitialParameter.UserId,
                InitialParameter.IsUserToVisit,
                InitialParameter.VisitDate.Date,
                null,
                "report_stock_availability",
                null,
                null);

            // convert nnd brand to item
            Items = _reportTaskRepository.GetNndBrands(Session.Supplier)
                .Select(brand => new NndItemViewModel
                {
                    Items = brand.Nnds
                        .Select(nnd => new NndTypeItemViewModel
                        {
                            Name = nnd,
                            IsSelected = report?
                                .FirstOrDefault()?
                                .TaskData?
                                .StockAvailability?
                                .FirstOrDefault(s => s.Slug == brand.Slug)?
                                .Nnds?
                                .Contains(nnd)
                                ?? false
                        })
                        .ToObservableCollection(),
                    Name = brand.Name,
                    Slug = brand.Slug
                })
                .ToObservableCollection();
        }

        /// <summary>
        /// If mapping or navigation throws, the error goes to HandleExceptionAsync, which is not
        /// awaited, and the view stays open.
        /// </summary>
        private async Task SaveAsync()
        {
            try
            {
                var result = Items.Select(ToWpNndBrand).ToList();

                await Navigation.Close<IList<WpTaskDataStockAvailability>>(this, result);
            }
            catch (Exception ex)
            {
                HandleExceptionAsync(ex, false);
            }
        }

        /// <summary>
        /// A brand with nothing ticked is still returned, with an empty Nnds list.
        /// </summary>
        private WpTaskDataStockAvailability ToWpNndBrand(NndItemViewModel item)
        {
            return new WpTaskDataStockAvailability
            {
                Name = item.Name,
                Nnds = item.Items.Where(i => i.IsSelected).Select(i => i.Name).ToList(),
                Slug = item.Slug
            };
        }
    }
}
