/*
 * Empty add-in subclass; its parameterless constructor adds no behavior.
 */
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    internal class InternalsAddIn : AddIn
    {
        public InternalsAddIn()
        {
        }
    }
}
