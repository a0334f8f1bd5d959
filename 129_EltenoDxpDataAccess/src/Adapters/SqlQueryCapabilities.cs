using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// Holds information related to capabilities when an adapter implements generic SQL custom query.
/// </summary>
[DataAccessApi]
public sealed class SqlQueryCapabilities
{
    /// <summary>
    /// Every value must be given explicitly here, unlike the JSON constructor, which falls back to
    /// defaults.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal SqlQueryCapabilities(bool supportsNestedAggregations,
        bool supportsCaseExpressions, bool supportsOrderedAggregated,
        bool supportsTuples, bool supportsMatchTextFunction, bool supportsKeyOfMethod,
        bool supportsTopClause, bool supportsSelectDistinct, bool supportsBinning,
        string splitMethodName, string substringMethodName, string whenBetweenMethodName,
        int maximumMarkingWhereClauseSize, int maximumMarkingInQuerySize)
    {
        this.SupportsNestedAggregations = supportsNestedAggregations;
        this.SupportsCaseExpressions = supportsCaseExpressions;
        this.SupportsOrderedAggregated = supportsOrderedAggregated;
        this.SupportsTuples = supportsTuples;
        this.SupportsMatchTextFunction = supportsMatchTextFunction;
        this.SupportsKeyOfMethod = supportsKeyOfMethod;
        this.SupportsTopClause = supportsTopClause;
        this.SupportsSelectDistinct = supportsSelectDistinct;
        this.SupportsBinning = supportsBinning;

        this.SplitMethodName = splitMethodName;
        this.SubstringMethodName = substringMethodName;
        this.WhenBetweenMethodName = whenBetweenMethodName;

        this.MaximumMarkingWhereClauseSize = maximumMarkingWhereClauseSize;
        this.MaximumMarkingInQuerySize = maximumMarkingInQuerySize;
    }

    /// <summary>
    /// Absent keys default to false, null method names and zero sizes. Keys must match the property
    /// names, because ToJsonBundle writes them with nameof.
    /// </summary>
    internal SqlQueryCapabilities(JsonBundle bundle)
    {
        this.SupportsNestedAggregations = bundle.GetBool(nameof(this.SupportsNestedAggregations), false);
        this.SupportsCaseExpressions = bundle.GetBool(nameof(this.SupportsCaseExpressions), false);
        this.SupportsOrderedAggregated = bundle.GetBool(nameof(this.SupportsOrderedAggregated), false);
        this.SupportsTuples = bundle.GetBool(nameof(this.SupportsTuples), false);
        this.SupportsMatchTextFunction = bundle.GetBool(nameof(this.SupportsMatchTextFunction), false);
        this.SupportsKeyOfMethod = bundle.GetBool(nameof(this.SupportsKeyOfMethod), false);
        this.SupportsTopClause = bundle.GetBool(nameof(this.SupportsTopClause), false);
        this.SupportsSelectDistinct = bundle.GetBool(nameof(this.SupportsSelectDistinct), false);
        this.SupportsBinning = bundle.GetBool(nameof(this.SupportsBinning), false);
        
        // A null method name means the data source has no such function, so absent entries read as
        // "unsupported".
        this.SplitMethodName = bundle.GetString(nameof(this.SplitMethodName), null);
        this.SubstringMethodName = bundle.GetString(nameof(this.SubstringMethodName), null);
        this.WhenBetweenMethodName = bundle.GetString(nameof(this.WhenBetweenMethodName), null);

        // Zero is what an absent entry gives; what a zero limit means is left to the code that
        // reads these values.
        this.MaximumMarkingWhereClauseSize = bundle.GetInt(nameof(this.MaximumMarkingWhereClauseSize), 0);
        this.MaximumMarkingInQuerySize = bundle.GetInt(nameof(this.MaximumMarkingInQuerySize), 0);
    }

    /// <summary>
    /// Gets a value indicating whether the data source supports aggregations and nested aggregate functions.
    /// </summary>
    public bool SupportsNestedAggregations { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports case expressions.
    /// </summary>
    public bool SupportsCaseExpressions { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports ordered aggregates.
    /// </summary>
    public bool SupportsOrderedAggregated { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports, tuples in in-operators.
    /// </summary>
    public bool SupportsTuples { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports the In-DB Construct of Match Text in In-DB filtering.
    /// </summary>
    public bool SupportsMatchTextFunction { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports the In-DB Construct of Key-of.
    /// </summary>
    public bool SupportsKeyOfMethod { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports the Top Clause.
    /// </summary>
    public bool SupportsTopClause { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports the Select Distinct.
    /// </summary>
    public bool SupportsSelectDistinct { get; }

    /// <summary>
    /// Gets a value indicating whether the data source supports the In-DB Construct of Binning.
    /// </summary>
    public bool SupportsBinning { get; }

    /// <summary>
    /// Gets the native function name of the split method of the data source. If the data source does not support
    /// the split method, the result would be <c>null</c>.
    /// </summary>
    public string SplitMethodName { get; }

    /// <summary>
    /// Gets the native function name of the substring method of the data source. If the data source does not support
    /// the substring method, the result would be <c>null</c>.
    /// </summary>
    public string SubstringMethodName { get; }

    /// <summary>
    /// Gets the native function name of the when-between method of the data source. If the data source does not support
    /// the when-between method, the result would be <c>null</c>.
    /// </summary>
    public string WhenBetweenMethodName { get; }

    /// <summary>
    /// Gets the maximum allowed number of marking lists in the 'Where clause' of a query. This is related to 
    /// Application.AdapterQueryMarkingWhereClauseSizeThreshold.
    /// </summary>
    public int MaximumMarkingWhereClauseSize { get; }

    /// <summary>
    /// Gets the maximum allowed number of marking conditions in a 'Where' query. A condition is a check for inclusion 
    /// in a list of elements. This relates to the capabilities of the data source, and it would be applied in queries 
    /// whose WHERE clause includes a large marking set.
    /// </summary>
    public int MaximumMarkingInQuerySize { get; }
    
    /// <summary>
    /// Gets a mutable copy of this instance.
    /// </summary>
    /// <returns>A mutable copy.</returns>
    public MutableSqlQueryCapabilities AsMutable() => new()
    {
        SupportsNestedAggregations = this.SupportsNestedAggregations,
        SupportsCaseExpressions = this.SupportsCaseExpressions,
        SupportsOrderedAggregated = this.SupportsOrderedAggregated,
        SupportsTuples = this.SupportsTuples,
        SupportsMatchTextFunction = this.SupportsMatchTextFunction,
        SupportsKeyOfMethod = this.SupportsKeyOfMethod,
        SupportsTopClause = this.SupportsTopClause,
        SupportsSelectDistinct = this.SupportsSelectDistinct,
        SupportsBinning = this.SupportsBinning,

        SplitMethodName = this.SplitMethodName,
        SubstringMethodName = this.SubstringMethodName,
        WhenBetweenMethodName = this.WhenBetweenMethodName,

        MaximumMarkingWhereClauseSize = this.MaximumMarkingWhereClauseSize,
        MaximumMarkingInQuerySize = this.MaximumMarkingInQuerySize
    };

    /// <summary>
    /// Writes every property under its own name, so a bundle from this method reads back through
    /// the JSON constructor with the same values.
    /// </summary>
    internal JsonBundle ToJsonBundle() => new JsonBundle
    {
        [nameof(this.SupportsNestedAggregations)] = this.SupportsNestedAggregations,
        [nameof(this.SupportsCaseExpressions)] = this.SupportsCaseExpressions,
        [nameof(this.SupportsOrderedAggregated)] = this.SupportsOrderedAggregated,
        [nameof(this.SupportsTuples)] = this.SupportsTuples,
        [nameof(this.SupportsMatchTextFunction)] = this.SupportsMatchTextFunction,
        [nameof(this.SupportsKeyOfMethod)] = this.SupportsKeyOfMethod,
        [nameof(this.SupportsTopClause)] = this.SupportsTopClause,
        [nameof(this.SupportsSelectDistinct)] = this.SupportsSelectDistinct,
        [nameof(this.SupportsBinning)] = this.SupportsBinning,
        [nameof(this.SplitMethodName)] = this.SplitMethodName,
        [nameof(this.SubstringMethodName)] = this.SubstringMethodName,
        [nameof(this.WhenBetweenMethodName)] = this.WhenBetweenMethodName,
        [nameof(this.MaximumMarkingWhereClauseSize)] = this.MaximumMarkingWhereClauseSize,
        [nameof(this.MaximumMarkingInQuerySize)] = this.MaximumMarkingInQuerySize,
    };
}
