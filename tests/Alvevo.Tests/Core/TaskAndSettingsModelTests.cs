/*
 * Tests of single model and service rules, each built by hand with only the services its rule
 * reads: a trade agreement converted to visibilities, FPX charges from cloud settings, a task's
 * local record, trip numbering, the journey plan fetch, a task history query and an offline user
 * reload. Fake<T> builds an interface whose calls go to one function, so a test answers only the
 * members it cares about. Recorder catches the URI of a Refit request and answers it itself, so
 * nothing leaves the process. Sessions are named with a fresh Guid so their stored settings and
 * trips do not meet other tests'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alvevo.Arclight.Base.Core.Models.Adapter;
using Alvevo.Arclight.Base.Core.Models.Alvevo.TripSummary;
using Alvevo.Arclight.Base.Core.Models.Azure;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Razer;
using Alvevo.Arclight.Base.Core.Models.Endpoint;
using Alvevo.Arclight.Base.Core.Models.Tasks;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
using Alvevo.Arclight.Base.Core.Models.WordPress.ProductTradeAgreement;
using Alvevo.Arclight.Base.Core.Repositories;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.SharedLibrary.Services;
using Newtonsoft.Json;
using Refit;
using Xamarin.Essentials.Interfaces;
using Xunit;

namespace Alvevo.Tests.Core
{
    /// <summary>A stand-in for an interface: each call goes to the given function (a value type's default for null).</summary>
    public class Fake<T> : DispatchProxy
    {
        /// <summary>
        /// The function every proxied call goes to, set by Of right after the proxy is created.
        /// </summary>
        Func<MethodInfo, object[], object> on;

        public static T Of(Func<MethodInfo, object[], object> on)
        {
            // Create returns a generated type that derives from Fake<T> and implements T; the cast
            // through object is needed because T and Fake<T> are unrelated at compile time.
            var fake = DispatchProxy.Create<T, Fake<T>>();
            ((Fake<T>)(object)fake).on = on;
            return fake;
        }

        /// <summary>
        /// A null answer becomes the return type's default (false, 0) for value types, since null
        /// cannot be unboxed into them; void and reference types, Task included, get null, so a
        /// caller awaiting a Task must be answered with a real one.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
            => on(method, args) ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);
    }

    /// <summary>
    /// Models read from the site and the local records built from tasks: a visibility trade agreement, the payment
    /// settings' FPX rates, a journey plan task's local record, the number of a new trip, the journey plan fetch, the task
    /// history query and the signed-in user's reload.
    /// Services a rule under test does not touch are passed as null (or answer defaults through Fake).
    /// </summary>
    public class TaskAndSettingsModelTests
    {
        /// <summary>
        /// Keeps the URI of the last request and answers 200 with an empty JSON array, which Refit
        /// reads as an empty list.
        /// </summary>
        class Recorder : HttpMessageHandler
        {
            public Uri Uri;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Uri = request.RequestUri;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("[]", Encoding.UTF8, "application/json") });
            }
        }

        [Fact]
        public void AVisibilityRuleKeyedByVariationIdIsConverted()
        {
            // One rule keyed by variation id 2011 for user id 5; Single below fails if the
            // conversion yields no visibility or more than one.
            var agreement = JsonConvert.DeserializeObject<WpProductTradeAgreement>(
                "{\"type\": \"visibility\", \"priority\": \"2\", \"rules\": [{\"product\": {\"key_type\": \"variation_id\", \"key\": \"2011\", \"value\": {\"is_active\": false}}, \"users\": [{\"key_type\": \"id\", \"key\": \"5\"}]}]}");

            var visibility = new WpProductTradeAgreementToProductVisibilities().ConvertTo(agreement).Single();

            Assert.Equal(2011, visibility.ProductId);
            Assert.Equal(2011, visibility.Id);
            Assert.Equal(5, visibility.UserId);
        }

        [Fact]
        public void FpxRatesInPercentOrAmountFormAreLoadedAndCharged()
        {
            var settings = CoreContainer.NewSettings(CoreContainer.NewSession("payment-" + Guid.NewGuid().ToString("N")));
            // One rate is given as a percent and one as a flat amount: 2.5% of 200 is 5 and the
            // flat rate is 5, so both methods must charge 5.
            settings.SetCloudSettings(null, JsonConvert.DeserializeObject<WpCloudSettings>(
                "{\"settings-payment\": {\"enable_payment\": true, \"submerchant_fpx_payment_method_rate\": \"2.5%\", \"submerchant_corporate_fpx_payment_method_rate\": \"5\"}}"));

            // enable_payment in the JSON is expected to show up as EnablePromptPayment.
            Assert.True(settings.CloudSettings.SettingsPayment.EnablePromptPayment);
            Assert.Equal(5m, new SubmerchantFpxPaymentMethod(null, null, null, settings).GetCharges(200m));
            Assert.Equal(5m, new SubmerchantCorporateFpxPaymentMethod(null, null, null, settings).GetCharges(200m));
        }

        [Fact]
        public void AForwardStockReportOfAJourneyPlanKeepsItsPlanIdsLocally()
        {
            var task = new ReportForwardStockTask
            {
                TaskType = "report_stock_share_of_shelf", VisitorId = 5, VisiteeId = 9, CompletedAt = DateTime.UtcNow,
                IsPartOfJourneyPlan = true, ScheduledDate = DateTime.Today, JourneyPlanId = 31, JourneyPlanTaskId = 32,
            };

            // The plan ids 31 and 32 must survive the conversion to the local record.
            var record = task.ToWpTask();

            Assert.Equal(31, record.JourneyPlanId);
            Assert.Equal(32, record.JourneyPlanTaskId);
        }

        /// <summary>A trip started today after one that ended on an earlier day (with orders) is today's first trip.</summary>
        [Fact]
        public async Task ATripStartedAfterOneOfAnEarlierDayIsNumberedOne()
        {
            var now = DateTime.Now;
            // Trip ids follow prefix-date-sequence; the ended trip is yesterday's second, and the
            // fake fetch gives it one order.
            var ended = new StartEndTripSummaryModel { Id = 1, TripID = $"AG1-{now.AddDays(-1):yyyyMMdd}-2", TripStartDateTime = now.AddDays(-1) };
            var database = Fake<IDatabaseService>.Of((m, a) => m.Name == nameof(IDatabaseService.GetAll) ? new List<StartEndTripSummaryModel> { ended } : null);
            var fetch = Fake<IFetchService>.Of((m, a) => m.Name == nameof(IFetchService.GetOrdersByTripIdAsync) ? Task.FromResult<IList<WpOrder>>(new List<WpOrder> { new WpOrder() }) : null);

            var trip = await new TripSummaryRepository(database, null, fetch, null, null, null).GetLocalStartEndTripSummary(CoreContainer.NewSession("trips-" + Guid.NewGuid().ToString("N")).Supplier, new[] { "AG1" }, now);

            // A new day restarts the sequence, so today's trip is number 1 even though yesterday
            // reached 2.
            Assert.Equal($"AG1-{now:yyyyMMdd}-1", trip.TripID);
        }

        [Fact]
        public async Task TheJourneyPlanOfASelectedCustomerIsFetchedForTheRepresentative()
        {
            var session = CoreContainer.NewSession("plans-" + Guid.NewGuid().ToString("N"));
            session.SetCurrentUser(new WpUser { Id = 5 });
            var keys = new List<string>();
            // Records the second argument of every cooldown call; the assertion expects exactly
            // one key.
            var cooldown = Fake<ICooldownService>.Of((m, a) => { keys.Add((string)a[1]); return Task.CompletedTask; });
            // Every other settings member answers its default, so only IsOnline reports true.
            var settings = Fake<ISettingsService>.Of((m, a) => m.Name == nameof(ISettingsService.IsOnline) ? (object)true : null);
            // GetAll answers a new empty instance of whatever type it returns, so the repository
            // gets an empty collection instead of null.
            var database = Fake<IDatabaseService>.Of((m, a) => m.Name == nameof(IDatabaseService.GetAll) ? Activator.CreateInstance(m.ReturnType) : null);
            var repository = new JourneyPlanRepository(cooldown, database, null, null, session, settings, null, null, null, null, null);

            await repository.GetJourneyPlanAsync(session.Supplier, new WpUser { Id = 9 }, "price_check");

            // The key carries 5, the signed-in user, not 9, the customer passed in.
            Assert.Equal(new[] { session.Supplier.Subdomain + "_JourneyPlanVersion2_5" }, keys);
        }

        [Fact]
        public async Task TheCombinedJourneyPlanTaskHistoryFiltersByCustomerUserId()
        {
            var recorder = new Recorder();
            var endpoint = RestService.For<IWpRestApiTaskV1>(new HttpClient(recorder) { BaseAddress = new Uri("https://shop.example/wp-json/lv/v1") });

            // The customer id 9 is the second argument; the assertion expects it in the query as
            // customer_user_id.
            await endpoint.GetTaskHistoryForLvJourneyPlan(5, 9, "price_check", null, null, null, null, "date", "desc", 20, 1);

            Assert.Contains("customer_user_id=9", recorder.Uri.Query);
        }

        /// <summary>
        /// A forced reload of the signed-in user that cannot reach the backend (offline) keeps the user held, in memory
        /// and in the preferences a restart reads.
        /// </summary>
        [Fact]
        public async Task AForcedReloadOfTheSignedInUserOfflineKeepsTheUser()
        {
            // The wrapped IPreferences answers every call with null or a default.
            var preferences = new FastPreferencesService(Fake<IPreferences>.Of((m, a) => null));
            preferences.SetObject("UserKey", new User { Email = "manager@alvevo.example" });
            // The same preferences object backs both SessionService and AzureService, so both read
            // the user stored under UserKey.
            var azure = new AzureService(new SessionService(preferences), null, null, null, preferences, null);

            // true forces the reload, and no backend can answer it here.
            var user = await azure.GetSignedInUser(true);

            Assert.Equal("manager@alvevo.example", user?.Email);
            Assert.Equal("manager@alvevo.example", preferences.GetObject<User>("UserKey", null)?.Email);
        }
    }
}
