/*
 * Service provider for adapter execution. It answers for three service types itself and forwards
 * every other request to the wrapped provider. The session and method registry are looked up once
 * in the constructor, while the cache is created new for each context.
 */
using System;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal class DataAdapterExecutionContext : IDataAdapterExecutionContext, IServiceProvider
    {
        private readonly IServiceProvider serviceProvider;
        private readonly CxxSession session;
        /// <summary>
        /// Never taken from the wrapped provider, so cached entries live only as long as this
        /// context instance.
        /// </summary>
        private readonly ExecutionContextScopedCache cache = new ExecutionContextScopedCache();
        private readonly GlobalMethodRegistry globalMethodRegistry;

        public DataAdapterExecutionContext(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            // Resolved once, so a later change in the wrapped provider is not seen by this
            // context.
            this.session = this.serviceProvider.GetService<CxxSession>();
            this.globalMethodRegistry = this.serviceProvider.GetService<GlobalMethodRegistry>();
        }

        public CredentialsService CredentialsService
        {
            get
            {
                // Goes through GetService, so the credentials service comes from the wrapped
                // provider.
                return this.GetService<CredentialsService>();
            }
        }

        public IServiceProvider ServiceProvider
        {
            get
            {
                return this.serviceProvider;
            }
        }

        public T GetService<T>() where T : class
        {
            // The cast throws if a provider returns an object of another type, while null passes
            // through.
            return (T)GetService(typeof(T));
        }

        public object GetService(Type serviceType)
        {
            // These checks run before forwarding, so for these three types the wrapped provider's
            // own answer is never used.
            if (serviceType == typeof(ExecutionContextScopedCache))
            {
                return cache;
            }

            if (serviceType == typeof(CxxSession))
            {
                return session;
            }

            if (serviceType == typeof(GlobalMethodRegistry))
            {
                return globalMethodRegistry;
            }

            return serviceProvider.GetService(serviceType);
        }
    }
}
