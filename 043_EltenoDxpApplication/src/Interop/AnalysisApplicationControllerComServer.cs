using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Application.Interop
{
    /// <summary>
    /// The class that is exposed to COM as the server object.
    /// </summary>
    [Internal.EltenoInternal]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Guid("8b9a5de9-deb8-11db-97f1-0011d8b1a5f4")]
    [ProgId("Elteno.Dxp")]
    public sealed class AnalysisApplicationControllerComServer :
        IAnalysisApplicationController, IDisposable
    {
        private AnalysisApplicationController controller;
        private SingletonClassFactory singletonClassFactory;

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public AnalysisApplicationControllerComServer()
        {
        }

        #region Internal methods

        /// <summary>
        /// Wakes StartWithCommandLine and Exit calls that are waiting for a controller. The class
        /// factory is created once, on the first set.
        /// </summary>
        internal void SetController(AnalysisApplicationController controller)
        {
            lock (this)
            {
                this.controller = controller;
                Monitor.PulseAll(this);
            }
            if (singletonClassFactory == null)
            {
                singletonClassFactory = new SingletonClassFactory(this);
            }
        }

        internal void ClearController()
        {
            lock (this)
            {
                this.controller = null;
            }
        }

        #endregion

        #region IAnalysisApplicationController Members

        /// <summary>
        /// Calls <c>StartWithCommandLine</c> with the given argument and an empty command line. 
        /// </summary>
        /// <param name="callback">An AnalysisApplicationControllerCallback.</param>
        public void Start(object callback)
        {
            StartWithCommandLine(callback, string.Empty);
        }

        /// <summary>
        /// Starts the AnalysisApplication.
        /// </summary>
        /// <param name="callback">An AnalysisApplicationControllerCallback.</param>
        /// <param name="commandLine">A <see langword="string"/> containing the command line.</param>
        public void StartWithCommandLine(object callback, string commandLine)
        {
            // COM start requests block until a controller is connected. The lock is held during
            // the call into the controller.
            lock (this)
            {
                while (controller == null)
                {
                    Monitor.Wait(this);
                }
                // The callback goes through the GIT so the controller can unmarshal it on its own
                // thread. The controller revokes the cookie.
                uint callbackCookie = ComHelper.RegisterInGlobalInterfaceTable(callback);
                controller.StartWithCookie(callbackCookie, commandLine);
            }
        }

        /// <summary>
        /// Exits the application.
        /// </summary>
        public void Exit()
        {
            lock (this)
            {
                // Blocks the COM caller while no controller is set, for example between a
                // disconnect and a reconnect.
                while (controller == null)
                {
                    Monitor.Wait(this);
                }
                this.controller.Exit();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public void Dispose()
        {
            // Releasing the factory ends this object's role as the COM class object.
            if (singletonClassFactory != null)
            {
                singletonClassFactory.Dispose();
                singletonClassFactory = null;
            }
        }

        #endregion
    }
}
