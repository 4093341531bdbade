/*
 * Stores one planned customer visit on a date in a LiteDB collection, keyed by an Id built from
 * the date, the user and an optional trip. The short constructor leaves journey plan, trip and
 * representative empty, and the long one fills them. Lowercase expression indexes on the user's
 * company, phone, debtor code, email and full name support case-insensitive search alongside a
 * Date index.
 */
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;
using System;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("utv")]
    public class UserToVisit : ILiteObject
    {
        public UserToVisit()
        {
        }

        /// <summary>
        /// User must be non-null because its Id feeds the key; the trip part of the key is left
        /// empty.
        /// </summary>
        public UserToVisit(DateTime date, int index, WpUser user)
        {
            Date = date;
            User = user;
            Id = GenerateUniqueId(date, user.Id, null);
            Index = index;
        }

        public UserToVisit(DateTime date, int index, WpUser user, int journeyPlanId, int? tripId, int fromRepresentativeId)
        {
            Date = date;
            User = user;
            Id = GenerateUniqueId(date, user.Id, tripId);
            Index = index;
            JourneyPlanId = journeyPlanId;
            TripId = tripId;
            FromRepresentativeId = fromRepresentativeId;
        }

        /// <summary>
        /// The date is written as eight digits, year then month then day, followed by the user id
        /// and the trip: user 42 with trip 7 gives '&lt;date&gt;_42_trip_7', and a null trip leaves
        /// the key ending in '_trip_'. Index and journey plan are not part of it, so entries that
        /// share date, user and trip share a key.
        /// </summary>
        public static string GenerateUniqueId(DateTime date, int userId, int? tripId) => $"{date:yyyyMMdd}_{userId}_trip_{tripId}";

        public DateTime Date { get; set; }
        [BsonId(false)]
        public string Id { get; set; }
        public int? JourneyPlanId { get; set; }
        public int? FromRepresentativeId { get; set; }
        public int? TripId { get; set; }
        public int Index { get; set; }
        public WpUser User { get; set; }

        #region Queryables
        [JsonIgnore]
        public object LiteDbId => Id;

        public const string UserBillingAddressCompanyLowerExpression = "LOWER($.User.BillingAddress.Company)";

        public const string UserBillingAddressPhoneLowerExpression = "LOWER($.User.BillingAddress.Phone)";

        public const string UserDebtorCodeToLowerExpression = "LOWER($.User.DebtorCode)";

        public const string UserEmailLowerExpression = "LOWER($.User.Email)";

        public const string UserFullNameLowerExpression = "LOWER($.User.FirstName + ' ' + $.User.LastName)";

        public LiteIndex[] GetIndexes() => new LiteIndex[]
        {
            new LiteIndex(nameof(Date), false),
            new LiteIndex(nameof(UserBillingAddressCompanyLowerExpression), UserBillingAddressCompanyLowerExpression),
            new LiteIndex(nameof(UserBillingAddressPhoneLowerExpression), UserBillingAddressPhoneLowerExpression),
            new LiteIndex(nameof(UserDebtorCodeToLowerExpression), UserDebtorCodeToLowerExpression),
            new LiteIndex(nameof(UserEmailLowerExpression), UserEmailLowerExpression),
            new LiteIndex(nameof(UserFullNameLowerExpression), UserFullNameLowerExpression),
        };
        #endregion
    }
}
