using System;
using Utility = Elteno.Dxp.Internal.Utilities.ExceptionHelper;
using log4net;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Interop
{
    /// <summary>
    /// A remotable wrapper that lets the COM server live in its own AppDomain while the controller
    /// talks to it by proxy.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class AnalysisApplicationControllerMarshalByRefComServer :
        MarshalByRefObject, IDisposable
    {
        // The COM server.
        private AnalysisApplicationControllerComServer comServer;

        public AnalysisApplicationControllerMarshalByRefComServer()
        {
            comServer = new AnalysisApplicationControllerComServer();
        }

        /// <summary>
        /// Prevents this <see cref="MarshalByRefObject"/> instance's lifetime
        /// from expiring.
        /// </summary>
        /// <seealso cref="MarshalByRefObject.InitializeLifetimeService"/>
        /// <returns>
        /// Always returns <see langword="null"/> to prevent lifetime expiry.
        /// </returns>
        public override object InitializeLifetimeService()
        {
            // Lifetime is not limited, so the proxy held by the controller and by saved state
            // never expires.
            return null;
        }

        #region Internal methods

        internal void SetController(AnalysisApplicationController controller)
        {
            comServer.SetController(controller);
        }

        internal void ClearController()
        {
            comServer.ClearController();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose the COM server.
            comServer.Dispose();
        }

        #endregion
    }
}
