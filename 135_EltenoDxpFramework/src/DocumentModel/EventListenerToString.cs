/*
 * Formats an event listener of type T as a string.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
    internal delegate string EventListenerToString<T>(T eventListener);
}
