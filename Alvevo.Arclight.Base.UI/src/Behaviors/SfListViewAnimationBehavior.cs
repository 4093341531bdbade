/*
 * Fades an attached SfListView in over 250 ms each time its ItemsSource property changes.
 * Subscribing in OnAttachedTo and unsubscribing in OnDetachingFrom ties the fade to the
 * attachment.
 */
using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Behaviors
{
    /// <summary>
    /// Fades a list in whenever it receives a new items source, so reloaded rows appear smoothly
    /// instead of popping in.
    /// </summary>
    public class SfListViewAnimationBehavior : Behavior<SfListView>
    {
        private const uint FadeInDuration = 250;

        protected override void OnAttachedTo(SfListView listView)
        {
            base.OnAttachedTo(listView);
            listView.PropertyChanged += OnListViewPropertyChanged;
        }

        protected override void OnDetachingFrom(SfListView listView)
        {
            // Without this, a detached list would keep fading on every reload.
            listView.PropertyChanged -= OnListViewPropertyChanged;
            base.OnDetachingFrom(listView);
        }

        private static async void OnListViewPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any other property change, or a sender that is not an SfListView, is ignored.
            if (e.PropertyName != SfListView.ItemsSourceProperty.PropertyName || !(sender is SfListView listView))
            {
                return;
            }

            try
            {
                // Set to 0 first so the fade always starts fully transparent, even if a previous
                // fade left the list partly visible.
                listView.Opacity = 0;
                await listView.FadeTo(1, FadeInDuration, Easing.CubicOut);
            }
            catch (Exception ex)
            {
                PrintingService.PrintDebugInfo(ex);
                // Restores full opacity so a failed animation cannot leave the list invisible.
                listView.Opacity = 1;
            }
        }
    }
}
