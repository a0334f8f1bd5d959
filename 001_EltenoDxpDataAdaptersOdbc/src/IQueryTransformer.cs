using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Describes methods to transform a <see cref="SqlQuery"/>, before query formatting.
    /// </summary>
    /// <remarks>
    /// This should only be used for transformations specific to the target database backend.
    /// </remarks>
    internal interface IQueryTransformer {
        /// <summary>
        /// Gets a description of the transformation, for debugging purposes.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Transforms the query into a different query
        /// </summary>
        /// <param name="query">The original <see cref="SqlQuery"/>, unchanged.</param>
        /// <returns>A new, transformed, <see cref="SqlQuery"/>. If no changes was done, just returns from the input parameter.</returns>
        SqlQuery Transform(SqlQuery query);
    }
}
