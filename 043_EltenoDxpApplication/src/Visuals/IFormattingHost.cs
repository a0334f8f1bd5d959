/*
 * Holds current and default Formatting and gives a name for a category key.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    internal interface IFormattingHost
    {
        Formatting Formatting { get; }
        Formatting DefaultFormatting { get; }
        string GetName(CategoryKey key);
    }
}
