using System;

namespace Elteno.Dxp.Web
{
    /// <summary>
    ///     An object with timings for client-side rendering.
    /// </summary>
    public sealed class ClientRenderTelemetry
    {
        /// <summary>
        ///     Gets the time from the moment the client is selected until the images are loaded.
        /// </summary>
        public TimeSpan TimeToLoadImages { get; internal set; }

        /// <summary>
        ///     Gets the time from the last image being loaded until and the client is done rendering the page.
        /// </summary>
        public TimeSpan TimeToRenderPage { get; internal set; }
    }
}
