using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query
{
    /// <summary>
    /// Converts a SqlTreeNode object to a Elteno JSON formatted string that can be used when creating a JSON data table.
    /// </summary>
    [EltenoInternal]
    public static class JsonFormatter
    {
        /// <summary>
        /// Given a query tree node, create a Elteno JSON string from it
        /// </summary>
        /// <param name="query">The query tree node.</param>
        /// <returns></returns>
        public static string Format(SqlTreeNode query)
        {
            var visitor = new JsonFormatterVisitor();
            // The visitor walks the whole tree and yields a bundle; the JSON text comes from that
            // bundle, so each call needs a fresh visitor rather than a shared one.
            var bundle = query.Accept(visitor);
            return bundle.ToJson();
        }
    }
}
