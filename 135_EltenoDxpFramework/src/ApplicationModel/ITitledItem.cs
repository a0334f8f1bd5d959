/*
 * An item that carries both a plain title and a title expression, each readable and writable.
 */
namespace Elteno.Dxp.Framework.ApplicationModel
{
    internal interface ITitledItem
    {
        string Title { get; set; }

        string TitleExpression { get; set; }
    }
}
