namespace Elteno.Dxp.Application.Portfolio.Functions
{
    using System.Collections.Generic;
    using Elteno.Dxp.Application.Portfolio.Model;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Maps each column value to the set of row indexes that hold it.
    /// </summary>
    [DoNotUseOutsideAssembly]
    interface IColumnValueMatcher
    {
        int RowCount { get; }

        /// <summary>
        /// Returns false when the value occurs in no row.
        /// </summary>
        bool TryGetIndexSetFor(string value, out IndexSet indexSet);
    }

    /// <summary>
    /// Supplies the portfolio elements that a function acts on.
    /// </summary>
    internal interface IPortfolioElementProvider
    {
        /// <summary>
        /// Get the elements that a certain function would act upon.
        /// 
        /// Implementations should prefer to return an empty collection rather than throwing an exception.
        /// </summary>
        IEnumerable<PortfolioElement> Elements { get; }

        /// <summary>
        /// Tells whether it might be possible to get any elements of this provider.
        /// 
        /// Some functions allow you to configure data sources whose appropriateness can be determined
        /// synchronously. This allows invalid configuration to be identified earlier.
        /// </summary>
        /// <value>
        /// <c>true</c> if elements might be available; otherwise, <c>false</c>.
        /// </value>
        bool MayHaveElements { get; }
    }
}
