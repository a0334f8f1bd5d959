namespace Elteno.Dxp.Application.Portfolio.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Compares objects by content, separately from reference equality. Objects with equal content
    /// must return equal content hash codes.
    /// </summary>
    interface IContentEquatable<T>
    {
        bool EqualContent(T other);

        int GetContentHashCode();
    }

    interface IPortfolioNode
    {
        /// <summary>
        /// Gets all elements recursively.
        /// </summary>
        IEnumerable<PortfolioElement> GetElementsRecursively(TraversalMode traversalMode);

        /// <summary>
        /// Gets all node names recursively.
        /// </summary>
        IEnumerable<string> GetNamesRecursively();
    }
}
