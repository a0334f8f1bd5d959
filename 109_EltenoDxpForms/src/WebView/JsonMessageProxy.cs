using Elteno.Dxp.Internal;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// JSON message passing proxy object.
    /// 
    /// This object should not be used by any other assemblies outside Elteno.Dxp.Forms.
    /// </summary>
    [EltenoInternal, EditorBrowsable(EditorBrowsableState.Never), ComVisible(true)]
    public class JsonMessageProxy
    {
        /// <summary>
        /// Occurs for each Json message the proxy receives.
        /// </summary>
        event System.EventHandler<string> JsonMessage;

        /// <summary>
        /// Supports bi-directional communication with the browser.
        /// </summary>
        /// <param name="json">the json message to post</param>
        public void PostJsonMessage(string json)
        {
            // Copying the delegate to a local keeps a subscriber removed between the check and the
            // call from causing a null reference.
            var handler = JsonMessage;

            if (handler != null)
                handler(this, json);
        }

        /// <summary>
        /// Installs a JSON message object in the Web Browser.
        /// </summary>
        /// <param name="browser">Web Browser</param>
        /// <param name="eventHandler">Event Handler</param>
        [DoNotUseOutsideAssembly]
        internal static void Install(WebBrowser browser, System.EventHandler<string> eventHandler)
        {
            var proxy = new JsonMessageProxy();
            // Assigning instead of using += leaves the given handler as the only subscriber on
            // this new proxy.
            proxy.JsonMessage = eventHandler;

            // ObjectForScripting exposes this proxy to page script as window.external, which needs
            // the class to be ComVisible. PostJsonMessage is called on the UI thread.
            browser.ObjectForScripting = proxy;
        }
    }
}
