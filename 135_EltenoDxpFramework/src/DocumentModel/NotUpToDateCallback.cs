/*
 * A parameterless callback that returns nothing.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
    internal delegate void NotUpToDateCallback();
}
