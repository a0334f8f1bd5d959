/*
 * Exposes a watched property's current value together with the trigger tied to it.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IPropertyMonitor<T>
    {
        T PropertyValue { get; }

        Trigger PropertyTrigger { get; }

    }

}
