/*
 * Builds two lazily cached data templates that each produce a running, visible load-more
 * indicator. Its color comes from a resource looked up first in this view's resources and then in
 * the application's.
 */
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.ComboBox;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class ProductCatalogItemView : ContentView
    {
        private const string LoadMoreColorKey = "ArcLightBlue";

        private DataTemplate _firstLoadMoreTemplate;
        private DataTemplate _secondLoadMoreTemplate;

        /// <summary>
        /// Created on first read and reused afterward. The second template is a separate instance
        /// built from the same factory.
        /// </summary>
        internal DataTemplate FirstLoadMoreTemplate =>
            _firstLoadMoreTemplate ?? (_firstLoadMoreTemplate = new DataTemplate(CreateLoadMoreIndicator));

        internal DataTemplate SecondLoadMoreTemplate =>
            _secondLoadMoreTemplate ?? (_secondLoadMoreTemplate = new DataTemplate(CreateLoadMoreIndicator));

        private object CreateLoadMoreIndicator()
        {
            var indicator = new LoadMoreIndicator
            {
                IsRunning = true,
                IsVisible = true
            };

            // The color is applied only when the key is found and holds a Color. Otherwise the
            // indicator keeps its default color.
            if (TryFindResource(LoadMoreColorKey, out var value) && value is Color color)
            {
                indicator.Color = color;
            }

            return indicator;
        }

        /// <summary>
        /// View-level resources win over application-wide ones. With no current application, the
        /// lookup simply fails.
        /// </summary>
        private bool TryFindResource(string key, out object value)
        {
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return true;
            }

            var applicationResources = Application.Current?.Resources;
            if (applicationResources != null && applicationResources.TryGetValue(key, out value))
            {
                return true;
            }

            // The out parameter must be assigned on every path, so it is cleared before reporting
            // failure.
            value = null;
            return false;
        }
    }
}
