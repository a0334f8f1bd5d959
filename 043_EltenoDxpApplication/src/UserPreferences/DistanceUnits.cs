/*
 * Three distance unit choices with implicit values 0, 1 and 2.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(29, 0)]
    internal enum DistanceUnits
    {
        Metric,
        Imperial,
        NauticalMiles
    }
}
