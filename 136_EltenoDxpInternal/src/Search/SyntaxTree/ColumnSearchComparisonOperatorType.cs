namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// The comparison of a property search: ":" contains, "::" exact match, ":&gt;" and ":&lt;".
    /// </summary>
    internal enum ColumnSearchComparisonOperatorType
    {
        Contains,
        ExactMatch,
        GreaterThanOrEqual,
        LessThanOrEqual
    }
}
