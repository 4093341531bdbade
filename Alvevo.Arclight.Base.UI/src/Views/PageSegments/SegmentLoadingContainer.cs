/*
 * A grid that stacks a white panel with a running spinner over an empty content host until
 * LoadView builds the real view. Callers set ViewType first, and LoadView then creates that type
 * through its parameterless constructor, places it in the host, hides the spinner panel and sets
 * IsViewLoaded.
 */
using System;
using Xamarin.CommunityToolkit.Behaviors;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public class SegmentLoadingContainer : Grid
    {
        private ContentView LazyView { get; set; }
        private Grid LoadingGrid { get; set; }
        public Type ViewType { get; set; }
        public bool IsViewLoaded { get; set; }
        

        public SegmentLoadingContainer()
        {
            ActivityIndicator loadingIndicator = new ActivityIndicator()
            {
                IsEnabled = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            
            LoadingGrid = new Grid();
            LoadingGrid.BackgroundColor = Color.White;
            LoadingGrid.Children.Add(loadingIndicator);

            this.LazyView = new ContentView();
            this.Children.Add(this.LazyView);
            // Added after the content host in the same cell, so the loading panel draws on top of
            // it.
            this.Children.Add(this.LoadingGrid);
        }

        public void LoadView()
        {
            // With no ViewType nothing is built, the spinner stays visible and IsViewLoaded is
            // unchanged.
            if (ViewType == null)
            {
                return;
            }
            // create view based on viewtype property
            View view = (View) Activator.CreateInstance(ViewType);
            // ViewType needs a public parameterless constructor and must derive from View, or the
            // creation or cast throws.
            this.LazyView.Content = view;
            HideLoading();
            IsViewLoaded = true;
        }

        public void HideLoading()
        {
            LoadingGrid.IsVisible = false;
        }
        
        public void ShowLoading()
        {
            LoadingGrid.IsVisible = true;
        }
    }
}
