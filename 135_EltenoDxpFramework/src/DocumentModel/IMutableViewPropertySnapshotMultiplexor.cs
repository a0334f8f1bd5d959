/*
 * Builds an override of filtered unfold managers, returned untyped as object.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IMutableViewPropertySnapshotMultiplexor
    {
        object CreateFilteredUnfoldManagersOverride();
    }
}
