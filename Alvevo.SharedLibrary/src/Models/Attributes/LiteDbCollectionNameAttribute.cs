/*
 * Class-level attribute holding a LiteDB collection name; a class may carry it only once, and
 * subclasses do not inherit it.
 */
using System;

namespace Alvevo.SharedLibrary.Models.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class LiteDbCollectionNameAttribute : Attribute
    {
        public string CollectionName { get; private set; }

        public LiteDbCollectionNameAttribute(string collectionName)
        {
            this.CollectionName = collectionName;
        }
    }
}
