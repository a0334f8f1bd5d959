/*
 * Typed runtime property that adds access to the ValueManager holding its values of type T.
 */
using Elteno.Dxp.Framework.DocumentModel.RuntimeProperties;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IRuntimeProperty<T> : IRuntimeProperty
    {
        ValueManager<T> ValueManager { get; }
    }
}
