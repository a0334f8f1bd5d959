/*
 * Adapts any COM object to IAnalysisApplicationControllerCallback through late-bound calls. Each
 * callback is optional: a null wrapped object or a missing member makes the call silently do
 * nothing. Otherwise the method of the same name is invoked with the context as its only argument.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Interop
{
    [DoNotUseOutsideAssembly]
    internal class ComCallback : IAnalysisApplicationControllerCallback
    {
        private object callback;

        public ComCallback(object callback)
        {
            this.callback = callback;
        }

        /// <summary>
        /// Returns the raw object so DisconnectComProxyDomain can register it again in the global
        /// interface table.
        /// </summary>
        public object GetWrappedImplementation()
        {
            return this.callback;
        }

        #region IAnalysisApplicationControllerCallback Members

        public void LoadViews(ILoadViewsContext context)
        {
            if (callback == null) return;
            if (!ComHelper.HasMember(callback, "LoadViews")) return;

            ComHelper.InvokeMethod(callback, "LoadViews", new object[] { context });
        }

        public void Started(IStartContext context)
        {
            if (callback == null) return;
            if (!ComHelper.HasMember(callback, "Started")) return;

            ComHelper.InvokeMethod(callback, "Started", new object[] { context });
        }

        public void Exited(IExitContext context)
        {
            if (callback == null) return;
            if (!ComHelper.HasMember(callback, "Exited")) return;

            ComHelper.InvokeMethod(callback, "Exited", new object[] { context });
        }

        #endregion
    }
}
