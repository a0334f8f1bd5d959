namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// A node of a parsed column search: it matches an item through a property lookup, and takes
    /// visitors.
    /// </summary>
    internal interface IColumnSearchExpression
    {
        /// <summary>
        /// Returns whether <paramref name="item"/> matches this expression; properties of the item
        /// are read through <paramref name="tryGetProperty"/>, which may be null.
        /// </summary>
        bool Match<T>(T item, InternalTryGetProperty<T> tryGetProperty);

        /// <summary>
        /// Calls the visitor's Visit overload for this node.
        /// </summary>
        void Accept(IColumnSearchVisitor visitor);

        /// <summary>
        /// Calls the visitor's Visit overload for this node and returns its result.
        /// </summary>
        T Accept<T>(IColumnSearchVisitor<T> visitor);
    }
}
