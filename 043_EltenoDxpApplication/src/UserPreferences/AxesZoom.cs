/*
 * Automatic or manual axis zoom, with explicit values 0 and 1.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(2, 0)]
    internal enum AxesZoom
    {
        Automatic = 0,
        Manual = 1,
    }
}
