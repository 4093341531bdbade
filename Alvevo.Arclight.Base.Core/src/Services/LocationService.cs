/*
 * Gets the device's current location through the injected geolocation service, running the request
 * via the main-thread dispatcher and returning a result object rather than letting exceptions
 * escape. The result carries whether a location came back; any exception yields a Failure instead.
 */
using System;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Tasks.Results;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;


namespace Alvevo.Arclight.Base.Core.Services
{
    public class LocationService : ILocationService
    {
        private readonly IGeolocation _geolocation;
        private readonly IMainThread _mainThread;


        public LocationService(IGeolocation geolocation, IMainThread mainThread)
        {
            _geolocation = geolocation;
            _mainThread = mainThread;
        }


        public async Task<IResult<Location>> GetLocationAsync(TimeSpan timeout = default)
        {
            try
            {
                return await _mainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // A default TimeSpan is zero, so calling with no argument requests the
                    // location with a 10-second timeout.
                    if (timeout == default)
                    {
                        timeout = TimeSpan.FromSeconds(10);
                    }


                    var request = new GeolocationRequest(GeolocationAccuracy.Default, timeout);
                    var location = await _geolocation.GetLocationAsync(request);

                    // The first argument is true only when the geolocation call returned a
                    // non-null location.
                    return new Result<Location>(location != null, location);
                });
            }
            catch
            {
                // This catches exceptions from both the main-thread dispatch and the geolocation
                // request.
                return new Failure<Location>();
            }
        }
    }
}
