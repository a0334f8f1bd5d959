/*
 * Keeps a list of custom application event handlers and, when an application instance is created,
 * passes that instance to each handler in the order they were registered.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Application
{
    internal sealed class ApplicationEventHandlerRegistry : ExtensionRegistry
    {
        /// <summary>
        /// Starts with zero capacity; duplicates are not filtered, so a handler registered twice is
        /// invoked twice.
        /// </summary>
        private readonly List<CustomApplicationEventHandler> eventHandlers = new List<CustomApplicationEventHandler>(0);

        internal void Register(CustomApplicationEventHandler eventHandler)
        {
            ValidateModificationAllowed();

            this.eventHandlers.Add(eventHandler);
        }

        internal void OnApplicationInstanceCreated(AnalysisApplication application)
        {
            ValidateReadingAllowed();

            foreach (CustomApplicationEventHandler eventHandler in eventHandlers)
            {
                eventHandler.InvokeOnApplicationInstanceCreated(application);
            }
        }
    }
}
