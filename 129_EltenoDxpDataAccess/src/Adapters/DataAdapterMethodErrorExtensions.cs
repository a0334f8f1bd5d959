/*
 * Lets a method error be wrapped in a new DataAdapterMethodException by calling error.Exception().
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal static class DataAdapterMethodErrorExtensions
    {
        public static DataAdapterMethodException Exception(this DataAdapterMethodError error)
        {
            return new DataAdapterMethodException(error);
        }
    }
}
