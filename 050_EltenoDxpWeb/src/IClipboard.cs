/*
 * Minimal clipboard contract with a single operation that sets text.
 */
namespace Elteno.Dxp.Web
{
    internal interface IClipboard
    {
        void SetText(string text);
    }
}
