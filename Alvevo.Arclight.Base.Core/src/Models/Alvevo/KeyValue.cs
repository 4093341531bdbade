/*
 * String key and value stored in LiteDB, with Key as the document id.
 */
using Alvevo.SharedLibrary.Models.Database;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo
{
    public class KeyValue : ILiteObject
    {
        #region ctor
        public KeyValue()
        {
        }
        public KeyValue(string key, string value)
        {
            Key = key;
            Value = value;
        }
        /// <summary>
        /// Builds a composite key: "a" and "b" give "a_b", while a null or empty secondary key
        /// leaves just "a".
        /// </summary>
        public KeyValue(string key, string secondaryKey, string value)
        {
            Key = GetKey(key, secondaryKey);
            Value = value;
        }
        #endregion ctor

        #region Properties
        /// <summary>
        /// With autoId false, LiteDB does not generate ids, so Key must be set before the object is
        /// stored.
        /// </summary>
        [LiteDB.BsonIdAttribute(autoId: false)]
        public string Key { get; set; }

        public string Value { get; set; }

        [JsonIgnore]
        public object LiteDbId
        {
            get { return Key; }
        }
        #endregion Properties
        #region methods
        public static string GetKey(string key, string secondaryKey)
        {
            if (!string.IsNullOrEmpty(secondaryKey))
                return key + "_" + secondaryKey;
            return key;
        }
        /// <summary>
        /// Returns null rather than any index definitions.
        /// </summary>
        public LiteIndex[] GetIndexes()
        {
            return null;
        }
        #endregion methods
    }
}
