/*
 * Holds one shared ConcatMethod, built from the name Concat and the || operator.
 */
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    internal static class PostgreSqlMethods
    {
        public static readonly ConcatMethod Concat = new ConcatMethod("Concat", "||");
    }
}
