/*
 * Holds an in-app notification that is stored in a LiteDB collection and converted to and from
 * flat string dictionaries. ConvertToNotification reads snake_case keys from an incoming payload
 * and parses the three numeric targets with ToInt. It also takes the first bracketed token out of
 * the message as the supplier. GetNotificationDictionary goes the other way with camelCase keys,
 * such as "message" coming in and "pushMessage" going out. Supplier and MessageEdited are set only
 * by the conversion and are not exported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    [LiteDbCollectionName("ntf")]
    public class Notification : ILiteObject
    {
        /// <summary>
        /// BsonId(true) turns on automatic id assignment in LiteDB, so a new notification can be
        /// inserted with Id left at 0.
        /// </summary>
        [BsonId(true)]
        public int Id { get; set; }

        public bool IsRead { get; set; }

        public string Message { get; set; }

        public string Subdomain { get; set; }

        public int TargetCategoryId { get; set; }

        public string TargetCategoryName { get; set; }

        public int TargetOrderId { get; set; }

        public int TargetProductId { get; set; }

        public string TargetView { get; set; }

        public string Supplier { get; set; }

        public string MessageEdited { get; set; }

        /// <summary>
        /// Set from the local clock when the object is built, so ConvertToNotification results
        /// carry the time of conversion, not a time read from the payload.
        /// </summary>
        public DateTime DateTime { get; set; } = DateTime.Now;

        public object LiteDbId => Id;

        /// <summary>
        /// Declares a single index, on Subdomain.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return new LiteIndex[]
                   {
                     new LiteIndex(nameof(Subdomain), false),
                   };
        }

        /// <summary>
        /// The int targets are written with ToString, so an unset target becomes "0", while null
        /// strings pass through as null values.
        /// </summary>
        public static Dictionary<string, string> GetNotificationDictionary(Notification notification)
        {
            return new Dictionary<string, string>
                   {
                     {"pushMessage", notification.Message},
                     {"targetSubdomain", notification.Subdomain},
                     {"targetView", notification.TargetView},
                     {"targetCategoryId", notification.TargetCategoryId.ToString()},
                     {"targetCategoryName", notification.TargetCategoryName},
                     {"targetProductId", notification.TargetProductId.ToString()},
                     {"targetOrderId", notification.TargetOrderId.ToString()}
                   };
        }

        public static Notification ConvertToNotification(IDictionary<string, string> data)
        {
            // Every key is optional; a missing key yields null here instead of a
            // KeyNotFoundException from the indexer.
            var message = data.ContainsKey("message") ? data["message"] : null;
            var subDomain = data.ContainsKey("target_subdomain") ? data["target_subdomain"] : null;
            var targetView = data.ContainsKey("target_view") ? data["target_view"] : null;
            var targetCategoryId = data.ContainsKey("target_category_id") ? data["target_category_id"] : null;
            var targetCategoryName = data.ContainsKey("target_category_name") ? data["target_category_name"] : null;
            var targetProductId = data.ContainsKey("target_product_id") ? data["target_product_id"] : null;
            var targetOrderId = data.ContainsKey("target_order_id") ? data["target_order_id"] : null;

            // Both stay empty strings, not null, when the message is empty or has no bracketed
            // token.
            string supplierName = string.Empty;
            string messageEdited = string.Empty;
            if (!string.IsNullOrEmpty(message))
            {
                // Lazy match of the text between square brackets: for "[ABC] Order shipped", group
                // 0 is "[ABC]" and group 1 is "ABC".
                string pattern = @"\[(.*?)\]";

                MatchCollection matches = Regex.Matches(message, pattern);
                // Only the first match becomes the supplier, but Replace removes every copy of
                // that bracketed text, so "[ABC] x [ABC]" gives MessageEdited " x " (spaces kept)
                // and Supplier "ABC".
                if (matches != null && matches.Any())
                {
                    var supplierCodeWithBrackets = matches.First().Groups[0].Value;
                    messageEdited = message.Replace(supplierCodeWithBrackets, string.Empty);
                    supplierName = matches.First().Groups[1].Value;
                }
            }

            // Message keeps the original text with its brackets; MessageEdited holds the stripped
            // text.
            var notification = new Notification
                               {
                                 Message = message,
                                 Subdomain = subDomain,
                                 TargetCategoryId = targetCategoryId.ToInt(),
                                 TargetCategoryName = targetCategoryName,
                                 TargetOrderId = targetOrderId.ToInt(),
                                 TargetProductId = targetProductId.ToInt(),
                                 TargetView = targetView,
                                 Supplier = supplierName,
                                 MessageEdited = messageEdited
                               };

            return notification;
        }
    }
}
