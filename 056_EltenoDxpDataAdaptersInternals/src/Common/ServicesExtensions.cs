/*
 * RequireService fetches a service by type and throws InvalidOperationException naming the type
 * when none is available, instead of returning null.
 */
using System;

namespace Elteno.Dxp.Data.Adapters.Internals.Common {
    internal static class ServicesExtensions {
        public static TService RequireService<TService>(this IServiceProvider provider) where TService : class {
            var s = (TService)provider.GetService(typeof(TService));
            if (s == null) {
                throw ExceptionHelper.InvalidOperation("The service '{0}' is not available", typeof(TService).Name);
            }

            return s;
        }
    }
}
