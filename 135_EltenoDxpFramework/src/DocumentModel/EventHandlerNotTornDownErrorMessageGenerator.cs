using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A class used to create an error message.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class EventHandlerNotTornDownErrorMessageGenerator<T>
    {
        /// <summary>
        /// Creates an error message.
        /// </summary>
        /// <param name="eventListeners">A list of event listeners.</param>
        /// <param name="eventListenerToString">Converter from listener to string</param>
        public static string CreateMessage(IEnumerable<T> eventListeners, EventListenerToString<T> eventListenerToString)
        {
            // Gives one line per listener, each ending in Environment.NewLine; no listeners gives
            // an empty string.
            var sb = new StringBuilder();
            foreach (var eventListener in eventListeners)
            {
                sb.Append(eventListenerToString.Invoke(eventListener) + System.Environment.NewLine);
            }

            return sb.ToString();
        }
    }
}
