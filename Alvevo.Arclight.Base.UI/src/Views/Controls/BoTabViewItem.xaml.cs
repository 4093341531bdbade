/*
 * A tab item that shows a loading placeholder until its real view is loaded on demand.
 * LoadPageAsync calls LoadViewAsync, which initializes the tab's view model at most once, gives
 * the placeholder the view type and binding context, and loads the view. It then raises appearing
 * and appeared on that view model. Taps are forwarded to the item's first tap gesture recognizer.
 */
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;
using System.Linq;
using System.Windows.Input;
using Alvevo.Arclight.Base.UI.Views.PageSegments;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial  class BoTabViewItem : TabViewItem, IBottomTabViewItem
    {
        public BaseViewModel TabViewModel { get; set; }

        public Type ViewType { get; set; }

        public bool IsInitialized { get; set; }

        public Thickness MenuMargin { get; set; }

		public bool IsShowingText 
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Each read of this property builds a new Command instance.
		/// </summary>
		public ICommand TabTappedCommand =>
			new Command<BoTabViewItem>(
				selectedTab =>
				{
					TabTappedFunction(selectedTab);
				});

		public BoTabViewItem()
		{
			InitializeComponent();

			// Content must remain a SegmentLoadingContainer, because both load methods cast it and
			// read IsViewLoaded.
			var loadingContainer = new SegmentLoadingContainer { };

			loadingContainer.ShowLoading();

			Content = loadingContainer;
		}

		async Task InitializeTabViewModelAsync()
		{
			if (!IsInitialized)
			{
				await TabViewModel.Initialize();

				IsInitialized = true;
			}

		}
		public async Task LoadViewAsync()
		{
			var segLoad = (this.Content as SegmentLoadingContainer);
			if (!segLoad.IsViewLoaded)
			{
				await InitializeTabViewModelAsync();

				segLoad.ViewType = this.ViewType;

				// This is set before LoadView so that LoadPageAsync can read the view model back
				// from Content.
				this.Content.BindingContext = this.TabViewModel;
				
				segLoad.LoadView();
			}
		}

		public async Task LoadPageAsync()
		{
			// This skips the appearing and appeared calls once the view is already loaded.
			if (!(this.Content as SegmentLoadingContainer).IsViewLoaded)
			{
				await LoadViewAsync();

				var loadedViewModel = (this.Content.BindingContext as BaseViewModel);
				loadedViewModel.ViewAppearing();
				loadedViewModel.ViewAppeared();
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		public void TabTappedFunction(BoTabViewItem selectedTab)
		{
			var gestureRecognizers = selectedTab.GestureRecognizers;

			if (gestureRecognizers.Count > 0)
			{
				// Only the first recognizer is used, and only when it is a TapGestureRecognizer;
				// otherwise the tap is ignored.
				var tapGestureRecognizer =
					gestureRecognizers.FirstOrDefault() as TapGestureRecognizer;

				tapGestureRecognizer?.SendTapped(selectedTab);
			}
		}
	}
}
