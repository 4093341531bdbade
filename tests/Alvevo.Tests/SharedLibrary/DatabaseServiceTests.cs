/*
 * Tests DatabaseService on LiteDB data kept under a project name, using two small ILiteObject
 * models that supply their own id and an index on one field. xUnit builds a new class instance for
 * each test, so each test gets its own project name and starts empty, and Seed gives most tests
 * the same five items. The tests cover storing, reading, upserting, deleting, keyed collections,
 * ReplaceBulk, model indexes registered through Initialize, and each branch of LiteDbQueryBuilder.
 */
using System;
using System.Linq;
using Alvevo.SharedLibrary.Models.Database;
using Alvevo.SharedLibrary.Services;
using LiteDB;
using Xunit;

namespace Alvevo.Tests.SharedLibrary
{
    public class StoredItem : ILiteObject
    {
        /// <summary>
        /// With autoId off, the id is Id as set, so upserting an item whose Id already exists
        /// replaces it instead of adding a new one.
        /// </summary>
        [BsonId(autoId: false)]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Quantity { get; set; }
        public object LiteDbId => Id;
        public LiteIndex[] GetIndexes() => new[] { new LiteIndex(nameof(Name)) };
    }

    public class SearchableItem : ILiteObject
    {
        public int Id { get; set; }
        public string BillingAddressCompanyLowerExpression { get; set; }
        public object LiteDbId => Id;
        public LiteIndex[] GetIndexes() => new[] { new LiteIndex(nameof(BillingAddressCompanyLowerExpression)) };
    }

    public class DatabaseServiceTests
    {
        readonly DatabaseService database = new DatabaseService();
        /// <summary>
        /// The Guid makes the project name, and so the data it reaches, unique to this test
        /// instance.
        /// </summary>
        readonly string project = "shop-" + Guid.NewGuid().ToString("N");

        void Seed()
        {
            // Seeds ids 1 to 5 with Name "item i" and Quantity i*10, so quantities run 10, 20, 30,
            // 40, 50.
            database.Upsert(project, Enumerable.Range(1, 5).Select(i => new StoredItem { Id = i, Name = "item " + i, Quantity = i * 10 }));
        }

        [Fact]
        public void StoresFindsUpsertsAndDeletesInTheProjectDatabase()
        {
            Seed();
            Assert.Equal(5, database.GetAll<StoredItem>(project).Count);
            Assert.True(database.ExistById<StoredItem>(project, 3));
            Assert.Equal("item 2", database.GetById<StoredItem>(project, 2).Name);

            database.Upsert(project, new StoredItem { Id = 2, Name = "renamed", Quantity = 1 });
            // After the replace, only id 2 has Quantity 1, and the count stays 5 because nothing
            // was added.
            Assert.Equal("renamed", database.GetOne<StoredItem>(project, Query.EQ(nameof(StoredItem.Quantity), 1)).Name);
            Assert.Equal(5, database.GetAll<StoredItem>(project).Count);

            // Quantities 10 and 20 are below 30, so ids 1 and 2 go and 3, 4 and 5 stay.
            database.Delete<StoredItem>(project, Query.LT(nameof(StoredItem.Quantity), 30));
            Assert.Equal(new[] { 3, 4, 5 }, database.GetAll<StoredItem>(project).Select(x => x.Id).OrderBy(x => x));

            database.DeleteAll<StoredItem>(project);
            Assert.Empty(database.GetAll<StoredItem>(project));
            // a keyed collection is apart from the plain one
            database.Upsert(project, "cart", new StoredItem { Id = 9, Name = "keyed" });
            Assert.Single(database.GetAll<StoredItem>(project, "cart"));
            Assert.Empty(database.GetAll<StoredItem>(project));
        }

        [Fact]
        public void AProjectDatabaseOpensWithTheIndexesOfTheAppsModels()
        {
            // The app hands its model assembly over before any project database opens; a model
            // index with a long field name must not stop the database from opening.
            database.Initialize(new[] { typeof(SearchableItem).Assembly });
            database.Upsert(project, new SearchableItem { Id = 1, BillingAddressCompanyLowerExpression = "acme" });

            Assert.Single(database.Get<SearchableItem>(project, Query.EQ(nameof(SearchableItem.BillingAddressCompanyLowerExpression), "acme")));
        }

        [Fact]
        public void ReplaceBulkDeletesWhatIsGoneAndUpsertsTheRest()
        {
            Seed();
            var existing = database.GetAll<StoredItem>(project);
            // Existing ids are 1 to 5 and the new set holds 2 and 7, so 1, 3, 4 and 5 are deleted,
            // 2 is replaced and 7 is added.
            database.ReplaceBulk(project, existing, new[] { new StoredItem { Id = 2, Name = "two" }, new StoredItem { Id = 7, Name = "seven" } });

            var now = database.GetAll<StoredItem>(project).OrderBy(x => x.Id).ToList();
            Assert.Equal(new[] { 2, 7 }, now.Select(x => x.Id));
            Assert.Equal("two", now[0].Name);
        }

        [Theory]
        [InlineData("equals", new[] { 3 })]
        [InlineData("in", new[] { 1, 4 })]
        [InlineData("between", new[] { 2, 3, 4 })]
        [InlineData("between-exclusive", new[] { 3 })]
        [InlineData("and-or", new[] { 2, 5 })]
        [InlineData("not", new[] { 1, 2, 4, 5 })]
        [InlineData("not-query", new[] { 1, 2 })]
        [InlineData("contains", new[] { 5 })]
        [InlineData("empty", new[] { 1, 2, 3, 4, 5 })]
        public void QueryBuilderBranchesSelectTheRightDocuments(string branch, int[] expected)
        {
            Seed();
            var builder = LiteDbQueryBuilder.NewQuery();
            // "empty" matches no case, so the builder stays empty and its query selects all five
            // seeded items.
            switch (branch)
            {
                case "equals": builder.Equals(nameof(StoredItem.Name), "item 3"); break;
                case "in": builder.In("_id", 1, 4); break;
                // Quantities 20, 30 and 40 fall in the inclusive range (ids 2, 3, 4); with both
                // ends excluded only 30 is left (id 3).
                case "between": builder.Between(nameof(StoredItem.Quantity), 20, 40); break;
                case "between-exclusive": builder.Between(nameof(StoredItem.Quantity), 20, 40, startEqual: false, endEqual: false); break;
                case "and-or":
                    // Ids above 1 whose Quantity is 20 or 50 are 2 and 5, so the expected result
                    // needs the two conditions joined as an AND.
                    builder.GreaterThan("_id", 1)
                        .Or(Query.EQ(nameof(StoredItem.Quantity), 20), Query.EQ(nameof(StoredItem.Quantity), 50));
                    break;
                case "not": builder.Not("_id", 3); break;
                // Quantity below 30 leaves 10 and 20, that is ids 1 and 2.
                case "not-query": builder.Not(Query.GTE(nameof(StoredItem.Quantity), 30)); break;
                // "M 5" is expected to find "item 5", so the test expects the match to ignore
                // case.
                case "contains": builder.Contains(nameof(StoredItem.Name), "M 5"); break;
            }

            var found = database.Get<StoredItem>(project, builder.ToQuery());
            Assert.Equal(expected, found.Select(x => x.Id).OrderBy(x => x));
        }
    }
}
