using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.ApplicationModel;
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Holds global (to a given AP) timeout settings for streaming properties.
    /// </summary>
    internal static class StreamingPropertyTimeouts
    {
        /// <summary>
        /// A fixed 5-second default, set once and never changed in this class.
        /// </summary>
        internal static TimeSpan Default
        {
            get
            {
                return defaultTimeout;
            }
        }

        static TimeSpan defaultTimeout = TimeSpan.FromSeconds(5);
    }
}
