/*
 * Lets a web view raise a named event that carries an arbitrary data object.
 */
namespace Elteno.Dxp.Web.Typed
{
    internal interface IEventfulWebView
    {
        void TriggerEvent(string eventName, object data);
    }
}
