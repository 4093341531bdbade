/*
 * Class-level attribute holding a collection name, separate from LiteDbCollectionNameAttribute; a
 * class may carry it only once, and subclasses do not inherit it.
 */
using System;

namespace Alvevo.SharedLibrary.Models.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class LiteDbCollectionNameV2Attribute : Attribute
    {
        public string CollectionName { get; private set; }

        public LiteDbCollectionNameV2Attribute(string collectionName)
        {
            this.CollectionName = collectionName;
        }
    }
}
