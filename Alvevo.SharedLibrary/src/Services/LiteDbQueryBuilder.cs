using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Alvevo.SharedLibrary.Services
{
    /// <summary>
    /// Helper class to construct LiteDB queries<em>Default helper queries: LT (Less Than), LTE (Less Than or Equal), GT (Greater Than),
    /// GTE (Greater Than or Equal), Equals, Not (Not Equal), Between, Contains, In, Where</em><br />
    /// <br />
    /// <strong>Possible Example: LessThan and GreaterThan</strong>
    /// <code>
    /// lessThanCutoffDate = new DateTime(2019, 09, 01);
    /// moreThanCutoffDate = new DateTime(2019, 01, 01);
    ///
    /// var query = LiteDbQueryBuilder.NewQuery()
    ///     .LessThan("CreatedDate", lessThanCutoffDate)
    ///     .GreaterThan("CreatedDate", moreThanCutoffDate)
    ///     .ToQuery();
    /// </code>
    /// This will create the following LiteDB Query: <br />
    /// <br />
    /// Query relations combined utilzing <strong>AND</strong> statements: <strong>LT() &amp;&amp; GT()</strong>
    /// <br />
    /// <br />
    /// <strong>Possible Example: Contains and Equals</strong>
    /// <code>
    /// var query = LiteDbQueryBuilder.NewQuery()
    ///     .Contains("Name", "Sample Na")
    ///     .Equals("IsActive", true)
    ///     .ToQuery();
    /// </code>
    /// This will create the following LiteDB Query: <br />
    /// <br />
    /// Query relations combined utilzing <strong>AND</strong> statements: <strong>Contains() &amp;&amp; EQ()</strong>
    /// <br />
    /// <br />
    /// <strong>Possible Example: Not, In, Between</strong>
    /// <code>
    /// var query = LiteDbQueryBuilder.NewQuery()
    ///     .Not("Name", "Example")
    ///     .In("LastName", "Alpha", "Beta")
    ///     .Between("BirthDate", new DateTime(2000, 01, 01), new DateTime(2019, 12, 30))
    ///     .ToQuery();
    /// </code>
    /// This will create the following LiteDB Query: <br />
    /// <br />
    /// Query relations combined utilzing <strong>AND</strong> statements: <strong>Not() &amp;&amp; In() &amp;&amp; BETWEEN()</strong>
    /// </summary>
    public class LiteDbQueryBuilder
    {
        /// <summary>
        /// Each condition method appends one entry here; ToQuery joins all entries with AND.
        /// </summary>
        readonly IList<BsonExpression> Queries = new List<BsonExpression>();

        /// <summary>
        /// The constructor is private, so a builder can only be created through NewQuery.
        /// </summary>
        LiteDbQueryBuilder()
        {
        }


        /// <summary>
        /// Create a new LiteDb Query
        /// </summary>
        /// <returns>A new instance of <see cref="LiteDbQueryBuilder"/></returns>
        public static LiteDbQueryBuilder NewQuery() => new LiteDbQueryBuilder();


        /// <summary>
        /// The query a value LESS THAN a specific value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="value">Value to compare - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder LessThan(string name, BsonValue value)
        {
            // Every condition method adds one query and returns this same instance, so calls chain
            // and all change one builder.
            this.Queries.Add(Query.LT(name, value));
            return this;
        }

        /// <summary>
        /// The query a value LESS THAN OR EQUAL a specific value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="value">Value to compare - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder LessThanOrEqual(string name, BsonValue value)
        {
            this.Queries.Add(Query.LTE(name, value));
            return this;
        }

        /// <summary>
        /// The query a value GREATER THAN a specific value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="value">Value to compare - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder GreaterThan(string name, BsonValue value)
        {
            this.Queries.Add(Query.GT(name, value));
            return this;
        }

        /// <summary>
        /// The query a value GREATER THAN OR EQUAL a specific value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="value">Value to compare - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder GreaterThanOrEqual(string name, BsonValue value)
        {
            this.Queries.Add(Query.GTE(name, value));
            return this;
        }

        /// <summary>
        /// The query a value EQUALS a specific value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="value">Value to compare - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder Equals(string name, BsonValue value)
        {
            // This two-argument overload sits beside the inherited Equals(object), which still
            // compares builders by reference.
            this.Queries.Add(Query.EQ(name, value));
            return this;
        }

        /// <summary>
        /// The query a value NOT EQUAL a specific value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="value">Value to compare - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder Not(string name, BsonValue value)
        {
            // This compares one field with one value; Not(Query) further down negates a whole
            // query instead.
            this.Queries.Add(Query.Not(name, value));
            return this;
        }

        /// <summary>
        /// The query a value Between a specific start value and end value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="startValue">Start value to compare - As a BsonValue</param>
        /// <param name="endValue">End value to compare - As a BsonValue</param>
        /// <param name="startEqual">Is the start value SHOULD included in the range query. Default(true) - Optional</param>
        /// <param name="endEqual">Is the end value SHOULD included in the range query. Default(true) - Optional</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder Between(string name, BsonValue startValue, BsonValue endValue, bool startEqual = true, bool endEqual = true)
        {
            // With both flags at their default of true, the bounds are included: Between("Age",
            // 18, 65) matches 18 and 65.
            this.Queries.Add(Query.And(startEqual ? Query.GTE(name, startValue) : Query.GT(name, startValue), endEqual ? Query.LTE(name, endValue) : Query.LT(name, endValue)));
            return this;
        }

        /// <summary>
        /// The query a value Contains a specific value
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="value">Value to compare - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder Contains(string name, BsonValue value)
        {
            // Contains works on text, so the value is cast to string before it is passed on.
            this.Queries.Add(Query.Contains(name, (string)value));
            return this;
        }

        /// <summary>
        /// The query a value In specific values
        /// </summary>
        /// <param name="name">Document Field to query</param>
        /// <param name="values">Values to check the field against. Ex: { "A", "B", "C" } - As a BsonValue</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder In(string name, params BsonValue[] values)
        {
            this.Queries.Add(Query.In(name, values));
            return this;
        }

        /// <summary>
        /// The query a value with a mathematical equation (like GT or LT)
        /// </summary>
        /// <param name="predicate">The predicate of the query, a LiteDB expression. Ex: Query.LT("Price", 100)</param>
        /// <returns>The correct instance of LiteDbQueryBuilder</returns>
        public LiteDbQueryBuilder Where(BsonExpression predicate)
        {
            // LiteDB 5 takes predicates as expressions, not delegates.
            this.Queries.Add(predicate);
            return this;
        }

        /// <summary>
        /// Apply one or more queries to the current query(s) - exporessed by statement: current &amp;&amp; x &amp;&amp; y &amp;&amp; z
        /// </summary>
        /// <param name="queries">One or more queries</param>
        /// <returns></returns>
        public LiteDbQueryBuilder And(params BsonExpression[] queries)
        {
            // A null or empty argument adds nothing, so And() with no queries leaves the builder
            // as it was.
            if (queries != null && queries.Any())
            {
                // A single query is added directly rather than wrapped in an AND of one.
                if (queries.Length == 1)
                {
                    this.Queries.Add(queries.First());
                }
                else
                {
                    // The group is ANDed with the other entries again in ToQuery, so the result is
                    // one flat AND.
                    this.Queries.Add(Query.And(queries));
                }
            }

            return this;
        }

        /// <summary>
        /// Apply one or more queries to the current query(s) - exporessed by statement: current &amp;&amp; (x || y || z)
        /// </summary>
        /// <param name="queries">One or more queries</param>
        /// <returns></returns>
        public LiteDbQueryBuilder Or(params BsonExpression[] queries)
        {
            // A null or empty argument adds nothing.
            if (queries != null && queries.Any())
            {
                // An OR of one term is just that term, so it becomes a plain AND condition with
                // the rest.
                if (queries.Length == 1)
                {
                    this.Queries.Add(queries.First());
                }
                else
                {
                    // The terms are ORed inside the group, but the group is ANDed with the rest:
                    // Equals("A", 1).Or(x, y) gives A == 1 && (x || y).
                    this.Queries.Add(Query.Or(queries));
                }
            }

            return this;
        }

        /// <summary>
        /// Add a pre-created query to be queried together
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public LiteDbQueryBuilder Add(BsonExpression query)
        {
            // The query is added as given and ANDed with the other entries.
            this.Queries.Add(query);
            return this;
        }

        /// <summary>
        /// Builds the queries added and returns it as a single combined query
        /// </summary>
        /// <returns>A single query combing all the queries added to the builder with ANDs</returns>
        public BsonExpression ToQuery() => this.GetCombinedQuery();

        BsonExpression GetCombinedQuery()
        {
            // An empty builder matches every document (every _id), not none.
            if (this.Queries == null || this.Queries.Count() == 0)
            {
                // All
                return Query.GTE("_id", BsonValue.MinValue);
            }
            else if (this.Queries.Count() == 1)
            {
                // A single query is returned as it is, without an AND wrapper.
                return this.Queries.First();
            }
            else
            {
                // ToArray copies the list, so further builder calls do not change a query already
                // returned.
                return Query.And(this.Queries.ToArray());
            }
        }

        /// <summary>
        /// This negates the whole query; Not(name, value) above compares a single field.
        /// </summary>
        public LiteDbQueryBuilder Not(BsonExpression query)
        {
            this.Queries.Add(BsonExpression.Create($"({query.Source}) = false", query.Parameters));
            return this;
        }
    }
}
