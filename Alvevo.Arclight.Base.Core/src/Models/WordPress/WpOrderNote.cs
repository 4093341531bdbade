/*
 * An order note as exchanged in JSON, stored in a LiteDB collection under its Id and indexed by
 * OrderId and IsCustomerNote.
 */
using System;
using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.WordPress
{
    [LiteDbCollectionNameV2("won")]
    public class WpOrderNote : ILiteObject
    {
        /// <summary>
        /// Not part of the JSON, so it has to be set locally before the note is stored, or it stays
        /// 0 and the OrderId index cannot link the note to its order.
        /// </summary>
        [JsonIgnore]
        [LocalAnnotation]
        public int OrderId { get; set; }

        [JsonProperty("id")]
        [BsonId(autoId: true)]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("customer_note")]
        public bool IsCustomerNote { get; set; }
        
        [JsonProperty("note_attachment")]
        public string NoteAttachment { get; set; }
        public object LiteDbId => Id;
        public LiteIndex[] GetIndexes()
        {
            return new[]
            {
                new LiteIndex(nameof(OrderId)),
                new LiteIndex(nameof(IsCustomerNote)),
            };
        }
    }
}
