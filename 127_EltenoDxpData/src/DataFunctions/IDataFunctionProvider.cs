using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Transformations;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Gives the expression layer access to data function executors without depending on them
    /// directly.
    /// </summary>
    internal interface IDataFunctionProvider
    {
        /// <summary>
        /// Returns the expression functions available by registered function executors.
        /// </summary>
        ImmutableList<DataFunctionExpressionFunction> GetExpressionFunctions();

        /// <summary>
        /// Creates an "approved data function finder" - a function that can find library entries and parse the
        /// stored definition file into data function definitions with the library infrastructure.
        /// </summary>
        /// <remarks>As it needs the <see cref="LibraryManager"/> PublicAPI to operate, the objects it
        /// returns should only be used inside holds that acquire PublicAPI locks.</remarks>
        ApprovedDataFunctionFinder CreateApprovedDataFunctionFinder();
    }
}
