/*
 * Extension that wraps a data adapter error in a new DataAdapterException; the caller still throws
 * it.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal static class DataAdapterErrorExtensions
    {
        public static DataAdapterException Exception(this DataAdapterError error)
        {
            return new DataAdapterException(error);
        }
    }
}
