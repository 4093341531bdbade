// Stand-in for MvvmCross (not served here): the navigation service. Navigate builds the view model
// through IoC (Prepare, Prepare(parameter), Initialize) and has the presenter show its view;
// the forms with a result wait until Close(viewModel, result) (or the view is destroyed: default).
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// MvvmCross's IMvxNavigationService also has the WillNavigate, DidNavigate, WillClose and
    /// DidClose events, and more Navigate overloads, such as navigating by Type or to an existing
    /// view model. This stub declares only these members and raises no events.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModelResult<TResult>;

        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>;

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);

        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter _presenter;
        private readonly IMvxViewModelLoader _viewModelLoader;

        public MvxNavigationService(IMvxViewPresenter presenter, IMvxViewModelLoader viewModelLoader)
        {
            _presenter = presenter;
            _viewModelLoader = viewModelLoader;
        }

        private IMvxViewPresenter Presenter => _presenter ?? Mvx.IoCProvider.Resolve<IMvxViewPresenter>();

        private IMvxViewModelLoader Loader => _viewModelLoader ?? Mvx.IoCProvider.Resolve<IMvxViewModelLoader>();

        public Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), presentationBundle);
            Loader.LoadViewModel(request, null);
            return Presenter.Show(request);
        }

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), presentationBundle);
            Loader.LoadViewModel(request, param, null);
            return Presenter.Show(request);
        }

        public Task<TResult> Navigate<TViewModel, TResult>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModelResult<TResult>
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), presentationBundle);
            TaskCompletionSource<object> closed = null;
            Loader.LoadViewModel(request, null, vm => closed = AwaitClose<TResult>(vm));
            return ShowAndWait<TResult>(request, closed, cancellationToken);
        }

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), presentationBundle);
            TaskCompletionSource<object> closed = null;
            Loader.LoadViewModel(request, param, null, vm => closed = AwaitClose<TResult>(vm));
            return ShowAndWait<TResult>(request, closed, cancellationToken);
        }

        /// <summary>Closes the view; the view model is then destroyed (ViewDestroy).</summary>
        public async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var closed = await Presenter.Close(viewModel);
            if (closed)
                viewModel.ViewDestroy(true);
            // A view model with a result closed without one: the caller's Navigate gets default.
            (viewModel.GetType().GetProperty("CloseCompletionSource")?.GetValue(viewModel) as TaskCompletionSource<object>)?.TrySetCanceled();
            return closed;
        }

        /// <summary>
        /// Closes the view, completes the caller's awaited Navigate with the result, then destroys the
        /// view model (so its ViewDestroy finds the result already given).
        /// </summary>
        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            var closed = await Presenter.Close(viewModel);
            viewModel.CloseCompletionSource?.TrySetResult(result);
            if (closed)
                viewModel.ViewDestroy(true);
            return closed;
        }

        /// <summary>Gives the view model the completion source its Close(viewModel, result) completes.</summary>
        private static TaskCompletionSource<object> AwaitClose<TResult>(IMvxViewModel viewModel)
        {
            var closed = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            ((IMvxViewModelResult<TResult>)viewModel).CloseCompletionSource = closed;
            return closed;
        }

        private async Task<TResult> ShowAndWait<TResult>(MvxViewModelRequest request, TaskCompletionSource<object> closed, CancellationToken cancellationToken)
        {
            if (!await Presenter.Show(request))
                return default;
            // Cancelling the token here only ends the wait with default and leaves the view shown.
            // MvvmCross instead closes the view model with a default result when the token is
            // cancelled.
            using (cancellationToken.Register(() => closed.TrySetCanceled()))
            {
                try
                {
                    return await closed.Task is TResult result ? result : default;
                }
                catch (OperationCanceledException)
                {
                    return default;
                }
            }
        }
    }
}
