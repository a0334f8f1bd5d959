using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// The mutable form of <see cref="SqlQueryCapabilities"/>, which an adapter fills in and then
/// turns into the immutable form with <see cref="AsImmutable"/>. The defaults describe a data
/// source with the common SQL features and no marking limits of its own.
/// </summary>
[DataAccessApi]
public sealed class MutableSqlQueryCapabilities
{
    /// <summary>
    /// Gets or sets whether the data source supports aggregations and nested aggregate functions.
    /// </summary>
    public bool SupportsNestedAggregations { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the data source supports case expressions.
    /// </summary>
    public bool SupportsCaseExpressions { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the data source supports ordered aggregates.
    /// </summary>
    public bool SupportsOrderedAggregated { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the data source supports tuples in in-operators.
    /// </summary>
    public bool SupportsTuples { get; set; }

    /// <summary>
    /// Gets or sets whether the data source supports the In-DB construct of Match Text.
    /// </summary>
    public bool SupportsMatchTextFunction { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the data source supports the In-DB construct of Key-of.
    /// </summary>
    public bool SupportsKeyOfMethod { get; set; }

    /// <summary>
    /// Gets or sets whether the data source supports the Top clause.
    /// </summary>
    public bool SupportsTopClause { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the data source supports Select Distinct.
    /// </summary>
    public bool SupportsSelectDistinct { get; set; } = true;

    /// <summary>
    /// Gets or sets whether the data source supports the In-DB construct of Binning.
    /// </summary>
    public bool SupportsBinning { get; set; }

    /// <summary>
    /// Gets or sets the native name of the split method, or <c>null</c> when there is none.
    /// </summary>
    public string SplitMethodName { get; set; }

    /// <summary>
    /// Gets or sets the native name of the substring method, or <c>null</c> when there is none.
    /// </summary>
    public string SubstringMethodName { get; set; }

    /// <summary>
    /// Gets or sets the native name of the when-between method, or <c>null</c> when there is none.
    /// </summary>
    public string WhenBetweenMethodName { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of marking lists in the where clause; a negative value
    /// sets no limit of the data source's own, so the application setting applies.
    /// </summary>
    public int MaximumMarkingWhereClauseSize { get; set; } = -1;

    /// <summary>
    /// Gets or sets the maximum number of marking conditions in a where query; zero or less sets no limit.
    /// </summary>
    public int MaximumMarkingInQuerySize { get; set; } = -1;

    /// <summary>
    /// Gets an immutable copy of this instance.
    /// </summary>
    public SqlQueryCapabilities AsImmutable() => new SqlQueryCapabilities(
        this.SupportsNestedAggregations, this.SupportsCaseExpressions, this.SupportsOrderedAggregated,
        this.SupportsTuples, this.SupportsMatchTextFunction, this.SupportsKeyOfMethod,
        this.SupportsTopClause, this.SupportsSelectDistinct, this.SupportsBinning,
        this.SplitMethodName, this.SubstringMethodName, this.WhenBetweenMethodName,
        this.MaximumMarkingWhereClauseSize, this.MaximumMarkingInQuerySize);
}
