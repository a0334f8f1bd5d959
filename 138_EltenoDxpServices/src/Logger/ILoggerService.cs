namespace Elteno.Dxp.Services.Logger
{
    using System;

    /// <summary>
    /// Interface of the ZALVINIA SOAP services used to log events on the server.
    /// </summary>
    internal interface ILoggerService
    {
        /// <summary>
        /// Logs an event.
        /// </summary>
        /// <param name="logTime">The time of the event.</param>
        /// <param name="originatingIp">The address the event originates from.</param>
        /// <param name="category">The category of the event.</param>
        /// <param name="action">The action that was performed.</param>
        /// <param name="success">Whether the action succeeded.</param>
        /// <param name="id">The id of the item concerned.</param>
        /// <param name="path">The path of the item concerned.</param>
        /// <param name="args">Additional arguments.</param>
        void Log(DateTime logTime, string originatingIp, string category, string action, bool success, string id, string path, string[] args);
    }
}
