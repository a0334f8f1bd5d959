/*
 * Internal axis transforms None, Log and Log10 with implicit values 0, 1 and 2.
 */
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(2, 0)]
    internal enum AxisTransform
    {
        None,
        Log,
        Log10
    }
}
