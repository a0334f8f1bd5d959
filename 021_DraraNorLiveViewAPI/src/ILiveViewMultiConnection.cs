using System;
using System.Collections.Generic;

namespace DraraNor.LiveView.API {
    /// <summary>
    /// The kind of connection created when multiple connections are allowed by setting the connection
    /// mode with <see cref="ILiveViewConnectionFactory.SetConnectionMode"/>.
    /// 
    /// Offers additional calls to access and manage inactive connections.
    /// </summary>
    /// <remarks>
    /// Added in SB release 8.3. This method is more useful for stand-by hosting. The cluster
    /// manager offers nominal support at this time. The documentation does not describe the 
    /// semantics associated with vector server instance allocations.
    /// </remarks>
    public interface ILiveViewMultiConnection : ILiveViewConnection, IDisposable {
        /// <summary>
        /// Return the main connection's control object. The active connection is set based on the specified mode.
        /// 
        /// clear current, current modes only support SINGLE_CONNECTION_ROUND_ROBIN mode.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="ILiveViewConnectionControl"/> object.
        /// </returns>
        ILiveViewConnectionControl CurrentConnection {
            // Returns the control that currently serves all client requests. Which one that is
            // depends on the connection mode.
            get;
        }

        /// <summary>
        /// All configuration items from the settings provided in the connection. Includes information about
        /// trying to make a connection as well.
        /// 
        /// Even if it is never most possible to connect, the instance appears in list.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="ILiveViewConnectionControl"/> object.
        /// </returns>
        List<ILiveViewConnectionControl> ConnectionControls
        {
            // Every configured entry appears here, including ones that never connected.
            get;
        }

    }
}
