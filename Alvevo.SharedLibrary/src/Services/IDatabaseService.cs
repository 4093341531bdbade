/*
 * Declares the data-access contract over LiteDB: one shared database, plus databases looked up by
 * a project key string, with typed collections limited to ILiteObject types. Many operations come
 * as overload families: with no project key, with a project key, or with a project key plus a
 * second key string, so the arguments a caller passes pick the target. Queries are passed as
 * LiteDB BsonExpression values, such as those LiteDbQueryBuilder builds. Ids are passed as
 * BsonValue, or as int, long or string. Deletion works at three scales: documents, whole
 * collections and whole databases.
 */
using LiteDB;
using Alvevo.SharedLibrary.Models.Database;
using System.Collections.Generic;
using System.Reflection;

namespace Alvevo.SharedLibrary.Services
{
    public interface IDatabaseService
    {
        LiteDatabase GetSharedDatabase();

        void Initialize(IEnumerable<Assembly> assemblies);

        /// <summary>
        /// Returns a whole LiteDatabase rather than one typed collection, so callers can use LiteDB
        /// directly beyond what the methods below offer.
        /// </summary>
        LiteDatabase GetProjectDatabase(string projectKey);

        /// <summary>
        /// All generic methods here are limited to ILiteObject types.
        /// </summary>
        ILiteCollection<T> GetSharedCollection<T>() where T : ILiteObject;

        ILiteCollection<T> GetProjectCollection<T>(string projectKey) where T : ILiteObject;

        ILiteCollection<T> GetProjectCollection<T>(string projectKey, string key) where T : ILiteObject;

        /// <summary>
        /// Exist tests a query without returning documents, and unlike Get it has no overload
        /// without a projectKey.
        /// </summary>
        bool Exist<T>(string projectKey, BsonExpression query) where T : ILiteObject;
        bool Exist<T>(string projectKey, string key, BsonExpression query) where T : ILiteObject;
        /// <summary>
        /// ExistById is overloaded for int, long and string ids, while GetById and DeleteById take
        /// a single BsonValue instead.
        /// </summary>
        bool ExistById<T>(string projectKey, int id) where T : ILiteObject;
        bool ExistById<T>(string projectKey, long id) where T : ILiteObject;
        bool ExistById<T>(string projectKey, string id) where T : ILiteObject;

        List<T> GetAll<T>() where T : ILiteObject;
        List<T> GetAll<T>(string projectKey) where T : ILiteObject;
        List<T> GetAll<T>(string projectKey, string key) where T : ILiteObject;

        /// <summary>
        /// skip and limit default to 0 and int.MaxValue, so leaving them out returns every match. A
        /// Query from LiteDbQueryBuilder.ToQuery fits here, and an empty builder gives Query.All,
        /// which matches every document.
        /// </summary>
        List<T> Get<T>(BsonExpression query, int skip = 0, int limit = int.MaxValue) where T : ILiteObject;
        List<T> Get<T>(string projectKey, BsonExpression query, int skip = 0, int limit = int.MaxValue) where T : ILiteObject;
        List<T> Get<T>(string projectKey, string key, BsonExpression query, int skip = 0, int limit = int.MaxValue) where T : ILiteObject;
        /// <summary>
        /// GetOne returns one T for a query, while Get above returns a List&lt;T&gt; of every match
        /// within skip and limit.
        /// </summary>
        T GetOne<T>(string projectKey, BsonExpression query) where T : ILiteObject;
        T GetOne<T>(string projectKey, string key, BsonExpression query) where T : ILiteObject;
        /// <summary>
        /// The id is a BsonValue, so int, long and string ids convert to it implicitly.
        /// </summary>
        T GetById<T>(string projectKey, BsonValue id) where T : ILiteObject;
        T GetById<T>(string projectKey, string key, BsonValue id) where T : ILiteObject;

        /// <summary>
        /// CountAll counts a project's collection with no query, while Count takes a query, with or
        /// without a projectKey.
        /// </summary>
        int CountAll<T>(string projectKey) where T : ILiteObject;
        int Count<T>(string projectKey, BsonExpression query) where T : ILiteObject;
        int Count<T>(BsonExpression query) where T : ILiteObject;

        /// <summary>
        /// T selects the collection, and TR is the type the field value is returned as.
        /// </summary>
        TR Max<T, TR>(string projectKey, string fieldName) where T : ILiteObject;

        /// <summary>
        /// Min mirrors Max: T picks the collection and TR the returned type. The field is named by
        /// a string, so a wrong name is not caught at compile time.
        /// </summary>
        TR Min<T, TR>(string projectKey, string fieldName) where T : ILiteObject;

        /// <summary>
        /// Inserting a single document needs both projectKey and key; the projectKey-only overloads
        /// take only sequences.
        /// </summary>
        void Insert<T>(string projectKey, string key, T doc) where T : ILiteObject;
        void Insert<T>(string projectKey, IEnumerable<T> docs) where T : ILiteObject;
        void Insert<T>(string projectKey, string key, IEnumerable<T> docs) where T : ILiteObject;
        void InsertBulk<T>(string projectKey, IEnumerable<T> docs) where T : ILiteObject;
        /// <summary>
        /// Upsert has single-document and sequence forms for each target: none, projectKey, and
        /// projectKey with key.
        /// </summary>
        void Upsert<T>(string projectKey, IEnumerable<T> docs) where T : ILiteObject;
        void Upsert<T>(IEnumerable<T> docs) where T : ILiteObject;
        void Upsert<T>(string projectKey, string key, IEnumerable<T> docs) where T : ILiteObject;
        void Upsert<T>(string projectKey, T doc) where T : ILiteObject;
        void Upsert<T>(T doc) where T : ILiteObject;
        void Upsert<T>(string projectKey, string key, T doc) where T : ILiteObject;
        /// <summary>
        /// ReplaceAll takes only the new documents, while ReplaceBulk below also takes the existing
        /// documents as a separate sequence.
        /// </summary>
        void ReplaceAll<T>(IEnumerable<T> replaceDocs) where T : ILiteObject;
        void ReplaceAll<T>(string projectKey, IEnumerable<T> replaceDocs) where T : ILiteObject;
        void ReplaceAll<T>(string projectKey, string key, IEnumerable<T> replaceDocs) where T : ILiteObject;
        void ReplaceBulk<T>(string projectKey, IEnumerable<T> existingDocs, IEnumerable<T> replaceDocs) where T : ILiteObject;
        void ReplaceBulk<T>(string projectKey, string key, IEnumerable<T> existingDocs, IEnumerable<T> replaceDocs) where T : ILiteObject;
        void DeleteAll<T>() where T : ILiteObject;
        void DeleteAll<T>(string projectKey) where T : ILiteObject;
        void DeleteAll<T>(string projectKey, string key) where T : ILiteObject;
        /// <summary>
        /// Delete removes either the given documents or whatever matches a query, and only the
        /// query form has an overload without a projectKey.
        /// </summary>
        void Delete<T>(string projectKey, IEnumerable<T> deleteDocs) where T : ILiteObject;
        void Delete<T>(BsonExpression query) where T : ILiteObject;
        void Delete<T>(string projectKey, BsonExpression query) where T : ILiteObject;
        void Delete<T>(string projectKey, string key, BsonExpression query) where T : ILiteObject;
        void Delete<T>(string projectKey, string key, IEnumerable<T> deleteDocs) where T : ILiteObject;
        void DeleteById<T>(string projectKey, BsonValue id) where T : ILiteObject;
        void DeleteById<T>(string projectKey, string key, BsonValue id) where T : ILiteObject;
        /// <summary>
        /// These delete whole databases rather than documents: all of them, every project's, only
        /// the shared one, or one project's.
        /// </summary>
        void DeleteDatabases();
        void DeleteProjectDatabases();
        void DeleteSharedDatabase();
        void DeleteProjectDatabases(string projectKey);
        void DisconnectProjectSpecificDatabases();
    }
}
