/*
 * Delegate that turns a ParameterValue into a plain object.
 */
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    internal delegate object ParameterValueConverter(ParameterValue parameterValue);
}
