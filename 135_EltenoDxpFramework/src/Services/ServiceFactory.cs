/*
 * Forms a chain of service factories: every Register and Use method traces the runtime type and
 * then forwards to the nested factory, if any, so one call reaches each factory in the chain.
 * Registries call the Register method for their level first and the matching Use method
 * afterwards. The global Use step additionally lets each factory add type bindings to the
 * PersistenceManager.
 */
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.Services
{
    internal class ServiceFactory : IServiceFactory
    {
        /// <summary>
        /// One logger for the class, so traces from subclasses carry their runtime type in the
        /// message, not in the logger name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ServiceFactory));
        /// <summary>
        /// Null ends the chain; each Register and Use method checks for it before forwarding.
        /// </summary>
        private readonly ServiceFactory nestedServiceFactory;

        public ServiceFactory(ServiceFactory nestedServiceFactory)
        {
            this.nestedServiceFactory = nestedServiceFactory;
        }

        public virtual void RegisterGlobalServices(GlobalServiceRegistry serviceRegistry)
        {
            // The trace message is built only when tracing is on, which avoids string
            // concatenation on every call.
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Register Global Services " + GetType()?.ToString());

            // The nested factory is called after this factory's trace but before any work a
            // subclass does after calling this base method.
            if (nestedServiceFactory != null)
                nestedServiceFactory.RegisterGlobalServices(serviceRegistry);
        }

        public virtual void RegisterUserServices(UserServiceRegistry serviceRegistry)
        {
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Register User Services " + GetType()?.ToString());

            if (nestedServiceFactory != null)
                nestedServiceFactory.RegisterUserServices(serviceRegistry);
        }

        public virtual void RegisterAnalysisServices(AnalysisServiceRegistry serviceRegistry)
        {
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Register Analysis Services " + GetType()?.ToString());

            if (nestedServiceFactory != null)
                nestedServiceFactory.RegisterAnalysisServices(serviceRegistry);
        }

        public virtual void RegisterAnalysisViewServices(AnalysisViewServiceRegistry serviceRegistry)
        {
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Register Analysis View Services " + GetType()?.ToString());

            if (nestedServiceFactory != null)
                nestedServiceFactory.RegisterAnalysisViewServices(serviceRegistry);
        }

        public virtual void UseGlobalServices(GlobalServiceRegistry serviceProvider)
        {
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Use Global Services " + GetType()?.ToString());

            if (nestedServiceFactory != null)
                nestedServiceFactory.UseGlobalServices(serviceProvider);

            // Runs after the nested factory's UseGlobalServices, which has already made its own
            // RegisterTypeBindings call, so for a chain outer→inner the inner factory's bindings
            // come first.
            PersistenceManager pm = serviceProvider.GetService<PersistenceManager>();

            RegisterTypeBindings(pm);
        }

        public virtual void UseUserServices(UserServiceRegistry serviceProvider)
        {
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Use User Services " + GetType()?.ToString());

            if (nestedServiceFactory != null)
                nestedServiceFactory.UseUserServices(serviceProvider);
        }


        public virtual void UseAnalysisServices(AnalysisServiceRegistry serviceProvider)
        {
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Use Analysis Services " + GetType()?.ToString());

            if (nestedServiceFactory != null)
                nestedServiceFactory.UseAnalysisServices(serviceProvider);
        }

        public virtual void UseAnalysisViewServices(AnalysisViewServiceRegistry serviceProvider)
        {
            if (TraceLogger.IsTraceEnabled(Log))
                TraceLogger.Trace(Log, "Use Analysis View Services " + GetType()?.ToString());

            if (nestedServiceFactory != null)
                nestedServiceFactory.UseAnalysisViewServices(serviceProvider);
        }


        /// <summary>
        /// Empty here; subclasses override it to add their bindings, which UseGlobalServices
        /// invokes once per factory in the chain.
        /// </summary>
        public virtual void RegisterTypeBindings(PersistenceManager persistenceManager)
        {

        }

    }
}
