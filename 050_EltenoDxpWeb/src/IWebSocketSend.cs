using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Json;
using System.Threading.Tasks;
namespace Elteno.Dxp.Web
{
    /// <summary>
    /// WebSocket messaging toward the client; check WebSocketEnabled before calling WebSocketSend.
    /// </summary>
    internal interface IWebSocketSend
    {
        /// <summary>
        /// if true the websocket can be used to send messages.
        /// </summary>
        bool WebSocketEnabled();

        /// <summary>
        /// send a message (type) and a bundle message.
        /// </summary>
        /// <param name="data">The actual property values to be read</param>
        /// <param name="ack">A delegate that takes a bool argument. Always called from AS context.</param>
        /// <returns>A task that could for instance be used to wait for a response to be sent</returns>
        Task WebSocketSend(string type, JsonBundle bundle, IReadResult data, System.Action<bool> ack = null);
    }

}
