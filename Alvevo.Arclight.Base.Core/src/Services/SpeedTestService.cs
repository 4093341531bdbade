/*
 * Measures download speed by timing one request for a static file through a REST service, and maps
 * a speed in kilobits per second to a bandwidth category. GetDownloadSpeedInKbpsAsync returns zero
 * when the request fails or reports no length, and GetBandwidthStatus maps exactly zero to Failed.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Enums;

namespace Alvevo.Arclight.Base.Core.Services
{
    public class SpeedTestService : ISpeedTestService
    {
        /// <summary>
        /// Upper bounds in kilobits per second for the Poor and Average categories.
        /// </summary>
        public const int PoorBandwidthInKbps = 150;
        public const int AverageBandwidthInKbps = 400;
        public const int GoodBandwidthInKbps = 1500;

        private readonly IRestConnectivityService _restConnectivity;

        public SpeedTestService(IRestConnectivityService restConnectivity)
        {
            _restConnectivity = restConnectivity;
        }

        /// <summary>
        /// Boundaries are inclusive: 150 is Poor, 151 to 400 is Average and above 400 is Good;
        /// exactly zero is Failed, and a negative value falls into Poor.
        /// </summary>
        public ConnectionBandwidth GetBandwidthStatus(decimal speedInKbps)
        {
            if (speedInKbps == decimal.Zero)
            {
                return ConnectionBandwidth.Failed;
            }
            else if (speedInKbps <= PoorBandwidthInKbps)
            {
                return ConnectionBandwidth.Poor;
            }
            else if (speedInKbps <= AverageBandwidthInKbps)
            {
                return ConnectionBandwidth.Average;
            }
            else
            {
                return ConnectionBandwidth.Good;
            }
        }

        public async Task<decimal> GetDownloadSpeedInKbpsAsync()
        {
            var watch = new Stopwatch();
            long length = 0;

            try
            {
                var httpClient = GetHttpClientForSpeedTest();
                var restApiService = _restConnectivity.GetRestService<Models.Endpoint.IWpRestApiSpeedTest>(httpClient, string.Empty, string.Empty);

                // Only the awaited request is timed; client and service setup are excluded.
                watch.Start();

                var response = await restApiService.GetResponseFromStaticFileForSpeedTest();

                watch.Stop();

                // A non-success status throws into the catch, leaving length at 0 so the computed
                // speed is zero.
                response.Content.EnsureSuccessStatusCode();

                // The Content-Length header is used as the byte count, not the number of bytes
                // actually read.
                length = response.ContentHeaders.ContentLength ?? 0;
            }
            catch
            {
                // The stopwatch is stopped on failure too, so elapsed time stays fixed while
                // length remains 0.
                watch.Stop();
            }

            // Bits per second divided by 1000, so this is kilobits per second;
            // e.g. 500000 bytes in 2 s gives 2000. A missing Content-Length also yields 0.
            var speedinKbps = (decimal)((length * 8 / watch.Elapsed.TotalSeconds) / 1000);

            return speedinKbps;
        }

        /// <summary>
        /// Each call builds a new client with caching disabled, a fixed base address and a
        /// five-second timeout, so a slower download throws, is caught, and reports zero.
        /// </summary>
        private static HttpClient GetHttpClientForSpeedTest()
        {
            var httpClient = new HttpClient();

            httpClient.DefaultRequestHeaders.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
            httpClient.BaseAddress = new Uri("https://shop.example");
            httpClient.Timeout = TimeSpan.FromSeconds(5);

            return httpClient;
        }
    }
}
