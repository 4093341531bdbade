/*
 * Builds the spinning load-more indicators for the top and bottom of the schedule list. Each
 * template makes a new indicator whose visibility is bound to a view-model flag, coloured from a
 * resource looked up on the page first, then on the application.
 */
using System.Collections.Generic;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.Core.ItemViewModels;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class SchedulePage : BaseContentPage<ScheduleViewModel>
    {
        private DataTemplate CreateTopLoadMoreTemplate()
        {
            // The lambda runs each time the template is used, so every use gets its own indicator.
            return new DataTemplate(() => CreateLoadMoreIndicator(nameof(ScheduleViewModel.IsIndicatorTopIsVisible)));
        }

        private DataTemplate CreateBottomLoadMoreTemplate()
        {
            return new DataTemplate(() => CreateLoadMoreIndicator(nameof(ScheduleViewModel.IsIndicatorBottomIsVisible)));
        }

        private LoadMoreIndicator CreateLoadMoreIndicator(string visibilityPath)
        {
            var indicator = new LoadMoreIndicator
            {
                IsRunning = true
            };
            indicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
            // The cast throws if the resource found is not a Color.
            indicator.Color = (Color)FindStaticResource("ArcLightBlue");
            return indicator;
        }

        private object FindStaticResource(string key)
        {
            // Page resources are checked first, so a page-level entry overrides an
            // application-level one with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;

            // A missing key throws instead of returning null, so template creation fails at this
            // point.
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }
    }
}
