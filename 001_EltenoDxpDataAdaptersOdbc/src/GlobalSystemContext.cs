/*
 * Service wrapper that creates a single SystemContext lazily on first use and disposes it together
 * with the service.
 */
using System;
using EltenoServices = Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal sealed class GlobalSystemContext : EltenoServices.IDisposableServiceForPublicServices
    {
        private readonly Lazy<SystemContext> systemContext;

        public GlobalSystemContext()
        {
            systemContext = new Lazy<SystemContext>(() => new SystemContext());
        }

        public SystemContext Context => systemContext.Value;

        /// <summary>
        /// Converting to SystemContext reads Context, so it also creates the context on first use.
        /// </summary>
        public static implicit operator SystemContext(GlobalSystemContext globalContext)
        {
            return globalContext.Context;
        }

        public void Dispose()
        {
            // Checking IsValueCreated stops disposal from creating a context that was never used.
            if (systemContext.IsValueCreated)
            {
                systemContext.Value.Dispose();
            }
        }
    }
}
