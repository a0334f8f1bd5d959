/*
 * Declares an assembly-internal contract with one parameterless Cancel method.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal interface IRenderCancelable
    {
        void Cancel();
    }
}
