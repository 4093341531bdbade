/*
 * Contract for objects that expose a LiteDB document id and their index definitions.
 */
using LiteDB;

namespace Alvevo.SharedLibrary.Models.Database
{
    public interface ILiteObject
    {
        object LiteDbId { get; }
        LiteIndex[] GetIndexes();
    }
}
