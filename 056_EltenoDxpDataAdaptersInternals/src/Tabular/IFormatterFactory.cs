using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// A class that can create a formatter visitor.
    /// </summary>
    internal interface IFormatterFactory
    {
        /// <summary>
        /// Creates a formatter visitor.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="parameters">The parameters to use with the formatter.</param>
        /// <returns>A sql query formatter.</returns>
        SqlQueryFormatterVisitor CreateFormatterVisitor(AdapterDataSchema schema, SqlParameterCollection parameters);
    }
}
