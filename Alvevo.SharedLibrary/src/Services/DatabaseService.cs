using Alvevo.SharedLibrary.Models.Attributes;
using Alvevo.SharedLibrary.Models.Database;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Alvevo.SharedLibrary.Services
{
	/// <summary>
	/// delete database when maintenance
	/// </summary>
	public class DatabaseService : IDatabaseService
	{
		// normally e-ordering must use only 1 collection for all project
		private const string DBFILENAME = "LiteCacheV4.db";
		// LiteDB 5 keeps written pages in this log beside the data file until a checkpoint, which Dispose
		// skips while another thread still reads or writes; a log left behind is read into the next database
		private const string LOGFILENAME = "LiteCacheV4-log.db";

		/// <summary>
		/// current only ffm need to be cache on new database
		/// </summary>
		/// <param name="subdomain"></param>
		/// <returns></returns>
		public bool IsFfm(string subdomain)
		{
			// Only these four subdomains switch collection naming to the V2 attribute; any other
			// key, including null, keeps V1 names.
			return subdomain == "ffm-sap"
							|| subdomain == "ffm-sap-sit"
							|| subdomain == "ffm-uat"
							|| subdomain == "staging-ffm";
		}

		/// <summary>
		/// shared
		/// </summary>
		LiteDatabase SharedDatabase { get; set; }

		/// <summary>
		/// project specific
		/// </summary>
		LiteDatabase ProjectDatabase { get; set; }

		/// <summary>
		/// to decide project specific db is connected to which project
		/// </summary>
		string ProjectKey { get; set; }

		/// <summary>
		/// Assemblies scanned for ILiteObject types when indexes are created; starts with this
		/// library's own assembly.
		/// </summary>
		List<Assembly> Assemblies { get; set; } = new List<Assembly>();

		/// <summary>
		/// The shared database is opened, and indexed, before any extra assemblies are added, so
		/// only this library's types get indexes in the shared file.
		/// </summary>
		public DatabaseService()
		{
			// auto create common database
			GetOrCreateDatabaseIfNeeded();

			// Added after the shared database is opened, so that first index pass scans an empty
			// list.
			var assembly = typeof(DatabaseService).Assembly;
			Assemblies.Add(assembly);

			// trigger poco to send null values
			BsonMapper.Global.SerializeNullValues = true;

			// trigger poco to let "" to be stored => ""
			// or to be stored => null
			BsonMapper.Global.EmptyStringToNull = false;
		}

		/// <summary>
		/// Only affects databases opened afterwards; an already open project database keeps the
		/// indexes it was given.
		/// </summary>
		public void Initialize(IEnumerable<Assembly> assemblies)
		{
			Assemblies.AddRange(assemblies);

			// LiteDB 5 publishes an entity mapper before its members are filled, so two threads meeting a model
			// type for the first time together can read a half-built one; build the models' mappers here, once,
			// as LiteDB 4 built each one whole before use.
			var visited = new HashSet<Type>();
			foreach (var type in Assemblies.SelectMany(a => a.DefinedTypes).Where(t => typeof(ILiteObject).IsAssignableFrom(t)))
			{
				BuildEntityMapper(type.AsType(), visited);
			}
		}

		private void BuildEntityMapper(Type type, HashSet<Type> visited)
		{
			if (type.IsArray || (type.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(type)))
			{
				foreach (var itemType in type.IsArray ? new[] { type.GetElementType() } : type.GetGenericArguments())
				{
					BuildEntityMapper(itemType, visited);
				}
				return;
			}
			if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters || !Assemblies.Contains(type.Assembly) || !visited.Add(type))
			{
				return;
			}
			typeof(BsonMapper).GetMethod(nameof(BsonMapper.Entity)).MakeGenericMethod(type).Invoke(BsonMapper.Global, null);
			foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				BuildEntityMapper(property.PropertyType, visited);
			}
		}

		#region initialize
		public LiteDatabase GetSharedDatabase()
		{
			return GetOrCreateDatabaseIfNeeded();
		}

		public LiteDatabase GetProjectDatabase(string projectKey)
		{
			return GetOrCreateDatabaseIfNeeded(projectKey);
		}
		#endregion

		#region Collection initializations
		/// <summary>
		/// Always resolves to the shared file, whatever project database is currently open.
		/// </summary>
		public ILiteCollection<T> GetSharedCollection<T>() where T : ILiteObject
		{
			var db = GetOrCreateDatabaseIfNeeded();

			// defined collection name
			var collectionName = GetCollectionNameFromAttribute(typeof(T));

			if (!string.IsNullOrEmpty(collectionName))
				return db.GetCollection<T>(collectionName);

			// or will use class name as collection name
			return db.GetCollection<T>();
		}

		/// <summary>
		/// A project key differing from the cached one reopens the project database, so alternating
		/// keys reopens the file on each switch.
		/// </summary>
		public ILiteCollection<T> GetProjectCollection<T>(string projectKey) where T : ILiteObject
		{
			var db = GetOrCreateDatabaseIfNeeded(projectKey);

			var useV2CollectionName = this.IsFfm(projectKey);

			// defined collection name
			var collectionName = GetCollectionNameFromAttribute(typeof(T), useV2CollectionName);

			if (!string.IsNullOrEmpty(collectionName))
				return db.GetCollection<T>(collectionName);

			// or will use class name as collection name
			return db.GetCollection<T>();
		}

		/// <summary>
		/// The suffixed collection gets no indexes, because the index pass only ensures the plain
		/// or attribute name.
		/// </summary>
		public ILiteCollection<T> GetProjectCollection<T>(string projectKey, string key) where T : ILiteObject
		{
			var collectionKey = GetCollectionKey<T>(key, useV2CollectionName: this.IsFfm(projectKey));
			var db = GetOrCreateDatabaseIfNeeded(projectKey);

			return db.GetCollection<T>(collectionKey);
		}

		/// <summary>
		/// get defined collection key/name
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <returns></returns>
		static string GetCollectionKey<T>(string key, bool useV2CollectionName) where T : ILiteObject
		{
			// Example: attribute name "Orders" with key "42" gives "Orders-42"; without an
			// attribute, class name "Item" gives "Item-42".
			var collectionName = GetCollectionNameFromAttribute(typeof(T), useV2CollectionName);

			// LiteDB 5 takes only letters, digits, _ and $ in a collection name, so "Orders-42"
			// is stored as "Orders_42".
			if (!string.IsNullOrEmpty(collectionName))
				return Regex.Replace($"{collectionName}-{key}", @"[^\w$]", "_");

			return Regex.Replace($"{typeof(T).Name}-{key}", @"[^\w$]", "_");
		}
		#endregion

		#region Getters
		/// <summary>
		/// Empty or whitespace project keys fall through to the shared database instead.
		/// </summary>
		public bool Exist<T>(string projectKey, BsonExpression query) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey);
			return collection.Exists(query);
		}

		public bool Exist<T>(string projectKey, string key, BsonExpression query) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey, key);
			return collection.Exists(query);
		}

		public bool ExistById<T>(string projectKey, int id) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey);
			return collection.Exists(Query.EQ("_id", id));
		}

		public bool ExistById<T>(string projectKey, long id) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey);
			return collection.Exists(Query.EQ("_id", id));
		}

		public bool ExistById<T>(string projectKey, string id) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey);
			return collection.Exists(Query.EQ("_id", id));
		}

		public List<T> GetAll<T>() where T : ILiteObject
		{
			return GetSharedCollection<T>().FindAll().ToList();
		}

		/// <summary>
		/// Any read failure whose message lacks "locked" clears the whole collection; the caller
		/// then gets an empty list, which is indistinguishable from no data.
		/// </summary>
		public List<T> GetAll<T>(string projectKey) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey).FindAll().ToList();
			}
			catch (Exception ex)
			{
				//ex. DB JSON corruption
				try
				{
					// Cleanup errors are swallowed so the read still returns an empty result.
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey);
				}
				catch { }

				return new List<T>();
			}
		}

		/// <summary>
		/// get collection with defined collection key and database
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		/// <returns></returns>
		public List<T> GetAll<T>(string projectKey, string key) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey, key).FindAll().ToList();
			}
			catch (Exception ex)
			{
				//ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey, key);
				}
				catch { }

				return new List<T>();
			}
		}

		/// <summary>
		/// limit defaults to int.MaxValue so callers get every match unless they page.
		/// </summary>
		public List<T> Get<T>(string projectKey, BsonExpression query, int skip = 0, int limit = int.MaxValue) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey).Find(query, skip, limit).ToList();
			}
			catch (Exception ex)
			{
				// ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey);
				}
				catch { }

				return new List<T>();
			}
		}

		public List<T> Get<T>(BsonExpression query, int skip = 0, int limit = int.MaxValue) where T : ILiteObject
		{
			try
			{
				return GetSharedCollection<T>().Find(query, skip, limit).ToList();
			}
			catch (Exception ex)
			{
				// ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex);
				}
				catch { }

				return new List<T>();
			}
		}

		/// <summary>
		/// get collection with defined collection key and database
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public List<T> Get<T>(string projectKey, string key, BsonExpression query, int skip = 0, int limit = int.MaxValue) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey, key).Find(query, skip, limit).ToList();
			}
			catch (Exception ex)
			{
				//ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey, key);
				}
				catch { }

				return new List<T>();
			}
		}

		/// <summary>
		/// Returns default (null for classes) both when nothing matches and when the read failed.
		/// </summary>
		public T GetOne<T>(string projectKey, BsonExpression query) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey).FindOne(query);
			}
			catch (Exception ex)
			{
				// ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey);
				}
				catch { }

				return default;
			}
		}

		/// <summary>
		/// get collection with defined collection key and database
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public T GetOne<T>(string projectKey, string key, BsonExpression query) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey, key).FindOne(query);
			}
			catch (Exception ex)
			{
				// ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey, key);
				}
				catch { }

				return default;
			}
		}

		public T GetById<T>(string projectKey, BsonValue id) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey).FindById(id);
			}
			catch (Exception ex)
			{
				// ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey);
				}
				catch { }

				return default;
			}
		}

		/// <summary>
		/// get collection with defined collection key and database
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public T GetById<T>(string projectKey, string key, BsonValue id) where T : ILiteObject
		{
			try
			{
				return GetProjectCollection<T>(projectKey, key).FindById(id);
			}
			catch (Exception ex)
			{
				// ex. DB JSON corruption
				try
				{
					DeleteCollectionFromDatabaseAndTrack<T>(ex, projectKey, key);
				}
				catch { }

				return default;
			}
		}

		/// <summary>
		/// Unlike the readers, count methods let exceptions propagate and never clear the
		/// collection.
		/// </summary>
		public int CountAll<T>(string projectKey) where T : ILiteObject
		{
			return GetProjectCollection<T>(projectKey).Count();
		}

		public int Count<T>(string projectKey, BsonExpression query) where T : ILiteObject
		{
			return GetProjectCollection<T>(projectKey).Count(query);
		}

		public int Count<T>(BsonExpression query) where T : ILiteObject
		{
			return GetSharedCollection<T>().Count(query);
		}
		#endregion

		#region Insert
		/// <summary>
		/// A null document is ignored silently rather than raising.
		/// </summary>
		public void Insert<T>(string projectKey, string key, T doc) where T : ILiteObject
		{
			if (doc == null)
				return;
			GetProjectCollection<T>(projectKey, key).Insert(doc);
		}

		public void Insert<T>(string projectKey, IEnumerable<T> docs) where T : ILiteObject
		{
			// Null or empty input returns early; Any() enumerates the sequence once more before
			// insertion, so lazy sequences run twice.
			if (docs == null || docs.Any() == false)
				return;

			GetProjectCollection<T>(projectKey).Insert(docs);
		}

		public void Insert<T>(string projectKey, string key, IEnumerable<T> docs) where T : ILiteObject
		{
			if (docs == null || docs.Any() == false)
				return;

			GetProjectCollection<T>(projectKey, key).Insert(docs);
		}

		/// <summary>
		/// Get max (deep search)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TR"></typeparam>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public TR Max<T, TR>(string projectKey, string fieldName) where T : ILiteObject
		{
			TR result = default;

			// Max over an empty collection yields MaxValue, which is mapped to default(TR) instead
			// of being cast.
			var val = GetProjectCollection<T>(projectKey).Max(fieldName);

			if (val != null && val.IsMaxValue == false)
				result = (TR)val.RawValue;

			return result;
		}

		/// <summary>
		/// Get min (deep search)
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TR"></typeparam>
		/// <param name="fieldName"></param>
		/// <returns></returns>
		public TR Min<T, TR>(string projectKey, string fieldName) where T : ILiteObject
		{
			TR result = default;

			var val = GetProjectCollection<T>(projectKey).Min(fieldName);

			if (val != null && val.IsMinValue == false)
				result = (TR)val.RawValue;

			return result;
		}

		/// <summary>
		/// append all
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="docs"></param>
		public void InsertBulk<T>(string projectKey, IEnumerable<T> docs) where T : ILiteObject
		{
			if (docs == null || docs.Any() == false)
				return;

			// Inserted in batches of 5000 documents.
			GetProjectCollection<T>(projectKey).InsertBulk(docs, 5000);
		}

		/// <summary>
		/// update exist or insert
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="docs"></param>
		public void Upsert<T>(string projectKey, IEnumerable<T> docs) where T : ILiteObject
		{
			if (docs == null || docs.Any() == false)
				return;

			GetProjectCollection<T>(projectKey).Upsert(docs);
		}

		public void Upsert<T>(IEnumerable<T> docs) where T : ILiteObject
		{
			if (docs == null || docs.Any() == false)
				return;

			GetSharedCollection<T>().Upsert(docs);
		}

		public void Upsert<T>(string projectKey, string key, IEnumerable<T> docs) where T : ILiteObject
		{
			if (docs == null || docs.Any() == false)
				return;

			GetProjectCollection<T>(projectKey, key).Upsert(docs);
		}

		public void Upsert<T>(string projectKey, T doc) where T : ILiteObject
		{
			if (doc == null)
				return;

			GetProjectCollection<T>(projectKey).Upsert(doc);
		}

		public void Upsert<T>(T doc) where T : ILiteObject
		{
			if (doc == null)
				return;

			GetSharedCollection<T>().Upsert(doc);
		}

		public void Upsert<T>(string projectKey, string key, T doc) where T : ILiteObject
		{
			if (doc == null)
				return;

			GetProjectCollection<T>(projectKey, key).Upsert(doc);
		}
		#endregion

		#region replaces
		/// <summary>
		/// Not atomic: if the insert throws, the old rows are already gone. A null list simply
		/// empties the collection.
		/// </summary>
		public void ReplaceAll<T>(IEnumerable<T> replaceDocs) where T : ILiteObject
		{
			var collection = GetSharedCollection<T>();
			// remove original data
			collection.DeleteAll();

			// add new data
			if (replaceDocs != null)
				collection.InsertBulk(replaceDocs, 5000);
		}

		/// <summary>
		/// If clearing fails, the new docs are upserted over the remaining rows and stale rows are
		/// kept.
		/// </summary>
		public void ReplaceAll<T>(string projectKey, IEnumerable<T> replaceDocs) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey);
			// remove original data
			try
			{
				collection.DeleteAll();
			}
			catch // in case delete fail
			{
				if (replaceDocs != null)
					collection.Upsert(replaceDocs);
				return;
			}

			// add new data
			if (replaceDocs != null)
			{
				try
				{
					// A leftover id makes the bulk insert throw a unique-key error; upsert then
					// writes over it instead.
					collection.InsertBulk(replaceDocs, 5000);
				}
				catch
				{
					// in case have exist data lead to unique exception
					collection.Upsert(replaceDocs);
				}
			}
		}

		public void ReplaceAll<T>(string projectKey, string key, IEnumerable<T> replaceDocs) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey, key);
			// remove original data
			collection.DeleteAll();

			// add new data
			if (replaceDocs != null)
				collection.InsertBulk(replaceDocs, 5000);
		}

		/// <summary>
		/// Removes existing docs absent from replaceDocs by LiteDbId, then upserts the rest.
		/// Example: existing ids 1,2,3 and replacements 2,4 delete 1 and 3, update 2 and add 4.
		/// </summary>
		public void ReplaceBulk<T>(string projectKey, IEnumerable<T> existingDocs, IEnumerable<T> replaceDocs) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey);

			if (replaceDocs != null && replaceDocs.Any())
			{
				if (existingDocs != null && existingDocs.Any())
				{
					// Comparison is quadratic: every existing doc scans the whole replacement
					// list.
					var removeDocs = existingDocs.Where(ed => !replaceDocs.Any(rd => rd.LiteDbId == ed.LiteDbId));

					if (removeDocs != null && removeDocs.Any())
						collection.DeleteMany(Query.In("_id", removeDocs.Select(x => new BsonValue(x.LiteDbId)).ToArray()));
				}
				collection.Upsert(replaceDocs);
			}
			else if (existingDocs != null && existingDocs.Any())
				collection.DeleteMany(Query.In("_id", existingDocs.Select(x => new BsonValue(x.LiteDbId)).ToArray()));
		}

		public void ReplaceBulk<T>(string projectKey, string key, IEnumerable<T> existingDocs, IEnumerable<T> replaceDocs) where T : ILiteObject
		{
			var collection = GetProjectCollection<T>(projectKey, key);

			if (replaceDocs != null && replaceDocs.Any())
			{
				if (existingDocs != null && existingDocs.Any())
				{
					var removeDocs = existingDocs.Where(ed => !replaceDocs.Any(rd => rd.LiteDbId == ed.LiteDbId));

					if (removeDocs != null && removeDocs.Any())
						collection.DeleteMany(Query.In("_id", removeDocs.Select(x => new BsonValue(x.LiteDbId)).ToArray()));
				}
				collection.Upsert(replaceDocs);
			}
			else if (existingDocs != null && existingDocs.Any())
				collection.DeleteMany(Query.In("_id", existingDocs.Select(x => new BsonValue(x.LiteDbId)).ToArray()));
		}
		#endregion

		#region Deleters
		public void DeleteAll<T>() where T : ILiteObject
		{
			GetSharedCollection<T>().DeleteAll();
		}

		/// <summary>
		/// get collection with defined collection key
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key"></param>
		public void DeleteAll<T>(string projectKey, string key) where T : ILiteObject
		{
			GetProjectCollection<T>(projectKey, key).DeleteAll();
		}

		public void DeleteAll<T>(string projectKey) where T : ILiteObject
		{
			GetProjectCollection<T>(projectKey).DeleteAll();
		}

		public void DeleteById<T>(string projectKey, BsonValue id) where T : ILiteObject
		{
			GetProjectCollection<T>(projectKey).Delete(id);
		}

		/// <summary>
		/// get collection with defined collection key
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public void DeleteById<T>(string projectKey, string key, BsonValue id) where T : ILiteObject
		{
			GetProjectCollection<T>(projectKey, key).Delete(id);
		}

		public void Delete<T>(string projectKey, IEnumerable<T> deleteDocs) where T : ILiteObject
		{
			if (deleteDocs != null && deleteDocs.Any())
				GetProjectCollection<T>(projectKey).DeleteMany(Query.In("_id", deleteDocs.Select(x => new BsonValue(x.LiteDbId)).ToArray()));
		}

		public void Delete<T>(BsonExpression query) where T : ILiteObject
		{
			GetSharedCollection<T>().DeleteMany(query);
		}

		public void Delete<T>(string projectKey, BsonExpression query) where T : ILiteObject
		{
			GetProjectCollection<T>(projectKey).DeleteMany(query);
		}

		/// <summary>
		/// get collection with defined collection key
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public void Delete<T>(string projectKey, string key, BsonExpression query) where T : ILiteObject
		{
			GetProjectCollection<T>(projectKey, key).DeleteMany(query);
		}

		/// <summary>
		/// get collection with defined collection key
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public void Delete<T>(string projectKey, string key, IEnumerable<T> deleteDocs) where T : ILiteObject
		{
			if (deleteDocs != null && deleteDocs.Any())
				GetProjectCollection<T>(projectKey, key).DeleteMany(Query.In("_id", deleteDocs.Select(x => new BsonValue(x.LiteDbId)).ToArray()));
		}
		#endregion

		#region File Cleaners
		/// <summary>
		/// Shared first, then every project subfolder's file; the project handle is disposed before
		/// its file is removed.
		/// </summary>
		public void DeleteDatabases()
		{
			DeleteSharedDatabase();
			DeleteProjectDatabases();
		}

		public void DeleteProjectDatabases()
		{
			if (ProjectDatabase != null)
			{
				ProjectDatabase.Dispose();
				ProjectDatabase = null;
			}
			if (!string.IsNullOrEmpty(ProjectKey))
				ProjectKey = null;

			// Every direct subfolder of the documents folder is treated as a possible project
			// cache, whether or not this service created it.
			var myDocsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			var directories = System.IO.Directory.GetDirectories(myDocsPath);

			if (directories != null)
				foreach (var directory in directories)
				{
					// GetDirectories returns full paths, so Combine keeps the directory path and
					// ignores the documents folder prefix.
					var projectDatabaseFullPath = System.IO.Path.Combine(myDocsPath, directory, DBFILENAME);
					if (System.IO.File.Exists(projectDatabaseFullPath))
						System.IO.File.Delete(projectDatabaseFullPath);
					var projectLogFullPath = System.IO.Path.Combine(myDocsPath, directory, LOGFILENAME);
					if (System.IO.File.Exists(projectLogFullPath))
						System.IO.File.Delete(projectLogFullPath);
				}
		}

		public void DeleteSharedDatabase()
		{
			if (SharedDatabase != null)
			{
				SharedDatabase.Dispose();
				SharedDatabase = null;
			}

			var sharedDatabaseFullPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DBFILENAME);
			if (System.IO.File.Exists(sharedDatabaseFullPath))
				System.IO.File.Delete(sharedDatabaseFullPath);
			var sharedLogFullPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), LOGFILENAME);
			if (System.IO.File.Exists(sharedLogFullPath))
				System.IO.File.Delete(sharedLogFullPath);
		}

		/// <summary>
		/// When the key matches the open project, its handle is disposed and the cached key is
		/// cleared before the project file is deleted.
		/// </summary>
		public void DeleteProjectDatabases(string projectKey)
		{
			if (ProjectKey == projectKey)
			{
				ProjectKey = null; // clear cached project key, the project file is no longer open
				if (ProjectDatabase != null)
				{
					ProjectDatabase.Dispose();
					ProjectDatabase = null;
				}
			}

			var databaseFullPath = GetDatabaseFullPath(projectKey);

			if (System.IO.File.Exists(databaseFullPath))
				System.IO.File.Delete(databaseFullPath);
		}
		#endregion

		#region Common Functions

		/// <summary>
		/// If not created, we need to create database connection
		/// </summary>
		/// <param name="projectKey"></param>
		LiteDatabase GetOrCreateDatabaseIfNeeded(string projectKey = null)
		{
			// Null or empty key selects the shared database; only one project database is held
			// open at a time.
			if (string.IsNullOrEmpty(projectKey))
			{
				if (SharedDatabase == null)
				{
					// Open or Create database
					SharedDatabase = new LiteDatabase(GetDatabaseFullPath(null));

					EnsureIndexForDatabase(SharedDatabase, false);
				}

				return SharedDatabase;
			}
			else
			{
				// Switching keys disposes the previous handle before replacing the field.
				if (ProjectDatabase == null || ProjectKey != projectKey)
				{
					if (ProjectDatabase != null)
						ProjectDatabase.Dispose();
					// auto create database with isDirectoryAutoCreate: true
					ProjectDatabase = new LiteDatabase(GetDatabaseFullPath(projectKey, true));
					ProjectKey = projectKey;

					//use new db
					EnsureIndexForDatabase(ProjectDatabase, useV2CollectionName: this.IsFfm(projectKey));
				}

				return ProjectDatabase;
			}
		}

		//-- create collection indexer
		private void EnsureIndexForDatabase(LiteDatabase database, bool useV2CollectionName)
		{
			foreach (var Assembly in Assemblies)
			{
				foreach (var typeInfo in Assembly.DefinedTypes)
				{
					// check model class implement ILiteObject
					if (typeInfo.ImplementedInterfaces.Contains(typeof(ILiteObject)))
					{
						// define collection name
						var collectionName = typeInfo.Name; // class name as collection name
						// V2 lookup falls back to the V1 attribute, then to the class name,
						// matching how collections are resolved elsewhere.
						var classCollectionName = GetCollectionNameFromAttribute(typeInfo.AsType(), useV2CollectionName); // check attribute
						if (!string.IsNullOrEmpty(classCollectionName))
						{
							collectionName = classCollectionName;
						}

						var collection = database.GetCollection(collectionName);

						// defined index key
						var instanceObj = (ILiteObject)Assembly.CreateInstance(typeInfo.FullName);
						if (instanceObj != null)
						{
							// add index for LiteDbId
							var indexes = new List<LiteIndex>()
							{
								new LiteIndex("LiteDbId", false)
							};

							// A null index list from the model is treated as no extra indexes.
							indexes.AddRange(instanceObj.GetIndexes() ?? new LiteIndex[] { });
							foreach (var indexInfo in indexes)
							{
								// LiteDB 5 takes index names of at most 32 characters.
								collection.EnsureIndex(indexInfo.Field.Length > 32 ? indexInfo.Field.Substring(0, 32) : indexInfo.Field, indexInfo.Expression, indexInfo.IsUnique);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// get defined collection name from attribute defition (virtual pagination support)
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		static string GetCollectionNameFromAttribute(Type type, bool useV2CollectionName = false)
		{
			// With V2 on, a V2 attribute wins; only when absent is the V1 name tried.
			var attribute = (useV2CollectionName ? (object)type.GetCustomAttributes(typeof(LiteDbCollectionNameV2Attribute), false).FirstOrDefault()
				: type.GetCustomAttributes(typeof(LiteDbCollectionNameAttribute), false).FirstOrDefault());

			if (attribute != null)
			{
				if (!useV2CollectionName)
					return ((LiteDbCollectionNameAttribute)attribute).CollectionName;
				return ((LiteDbCollectionNameV2Attribute)attribute).CollectionName;
			}
			
			if (useV2CollectionName)
			{
				// get v1 structure from v2 structure
				var v1attribute = (LiteDbCollectionNameAttribute)type.GetCustomAttributes(typeof(LiteDbCollectionNameAttribute), false).FirstOrDefault();
				if (v1attribute != null)
					return v1attribute.CollectionName;
			}

			return null;
		}
		#endregion

		/// <summary>
		/// json corroption detection & delete collection to restore
		/// </summary>
		/// <param name="ex"></param>
		void DeleteCollectionFromDatabaseAndTrack<T>(Exception ex) where T : ILiteObject
		{
			if (ShouldDeleteCollection(ex))
			{
				DeleteAll<T>();
			}
		}

		/// <summary>
		/// json corroption detection & delete collection to restore
		/// </summary>
		/// <param name="ex"></param>
		void DeleteCollectionFromDatabaseAndTrack<T>(Exception ex, string projectKey) where T : ILiteObject
		{
			// Clears only the plain collection; the keyed overload clears the suffixed one.
			if (ShouldDeleteCollection(ex))
			{
				DeleteAll<T>(projectKey);
			}
		}

		/// <summary>
		/// json corroption detection & delete collection to restore
		/// </summary>
		/// <param name="ex"></param>
		void DeleteCollectionFromDatabaseAndTrack<T>(Exception ex, string projectKey, string key) where T : ILiteObject
		{
			if (ShouldDeleteCollection(ex))
			{
				DeleteAll<T>(projectKey, key);
			}
		}

		/// <summary>
		/// <para>To decide collection is corrupted and need to be re-created, if thats the case, delete it =></para>
		/// <para>ex. DB JSON corruption.</para>
		/// <para>Will not delete if collection is locked</para>
		/// </summary>
		/// <param name="ex"></param>
		/// <returns></returns>
		private static bool ShouldDeleteCollection(Exception ex)
		{
			//ex. DB JSON corruption
			//but not locked, becoz cannot delete in use file
			return !ex.Message.Contains("locked");
		}

		/// <summary>
		/// generate database full path
		/// </summary>
		/// <param name="subdomain"></param>
		/// <param name="isDirectoryAutoCreate"></param>
		/// <returns></returns>
		string GetDatabaseFullPath(string subdomain = null, bool isDirectoryAutoCreate = false)
		{
			// Shared file sits directly in the documents folder; each project key becomes a
			// subfolder holding a file of the same name.
			var databaseFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

			//project specific caches
			if (!string.IsNullOrEmpty(subdomain))
				databaseFolder = System.IO.Path.Combine(databaseFolder, subdomain);

			//do not create directory automatically if database is deleted
			if (isDirectoryAutoCreate && !System.IO.Directory.Exists(databaseFolder))
				System.IO.Directory.CreateDirectory(databaseFolder);

			databaseFolder = System.IO.Path.Combine(databaseFolder, DBFILENAME);

			return databaseFolder;
		}

		/// <summary>
		/// detach all project specific database connection (mainly for logout)
		/// </summary>
		public void DisconnectProjectSpecificDatabases()
		{
			if (ProjectDatabase != null)
			{
				try
				{
					ProjectDatabase.Dispose();
				}
				catch { } //silent here
				ProjectDatabase = null;
			}

			if (!string.IsNullOrEmpty(ProjectKey))
				ProjectKey = null;
		}
	}
}
