/*
 * Session service for the remote Python service. It passes the PYTHON capability and the "Python"
 * display name to the base class, and supplies the retry time, the direct-use flag and the maximum
 * connect attempts from application settings.
 */
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class PythonServiceSessionService : RemoteServiceSessionService
    {
        public PythonServiceSessionService(ConnectivityService connectivityService)
            : base(connectivityService, RemoteServiceClient.Capabilities.PYTHON, "Python")
        {
        }

        /// <summary>
        /// Each of these properties reads the setting on every access, so a changed setting applies
        /// to the next use without rebuilding the service.
        /// </summary>
        protected override int DefaultRetryTime
        {
            get { return Settings.Default.DataFunctions_PythonServiceDefaultRetryTime; }
        }

        protected override bool UseServiceDirectly
        {
            get { return Settings.Default.DataFunctions_PythonServiceUseServiceDirectly; }
        } 

        protected override int MaxConnectAttempts
        {
            get { return Settings.Default.DataFunctions_PythonServiceMaxConnectAttempts; }
        }
    }
}
