/*
 * Supplies the shared Firebase messaging base service with this app's values: MainActivity as the
 * intent target, the push logo drawable, and the primary dark colour. The intent filters route
 * messaging and instance-id events to this service.
 */
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using Alvevo.Arclight.Base.Droid.Services;
using Xamarin.Essentials;

namespace Alvevo.Arclight.Inventory.Droid.Services
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class InventoryFirebaseMessagingService : ArclightFirebaseMessagingService
    {
        protected override Intent GetArclightMainActivityIntent()
        {
            return new Intent(this, typeof(MainActivity));
        }

        protected override int GetNotificationIcon()
        {
            return Resource.Drawable.appLogoPush;
        }

        protected override int GetColor()
        {
            // The colour is resolved through the application context, not through the service
            // instance.
            return Android.App.Application.Context.GetColor(Resource.Color.colorPrimaryDark);
        }
    }
}
