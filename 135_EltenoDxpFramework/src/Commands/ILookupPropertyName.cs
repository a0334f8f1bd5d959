/*
 * Resolves a property name string to its PropertyName object.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    internal interface ILookupPropertyName
    {
        PropertyName Get(string name);
    }
}
