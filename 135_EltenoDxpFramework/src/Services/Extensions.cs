using System;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Framework.Services
{
    /// <summary> 
    /// Extension methods for the application services framework.
    /// </summary> 
    [ApiVersion("5.0.0")]
    public static class Extensions
    {
        /// <summary> 
        /// Gets a service from the service provider. 
        /// </summary> 
        /// <typeparam name="TService">The service type.</typeparam> 
        [ApiVersion("5.0.0")]
        public static TService GetService<TService>(this IServiceProvider provider) where TService : class
        {
            // The cast is a reference conversion, so a null result from the provider comes back as
            // null, while a registered object of the wrong type would throw InvalidCastException
            // here.
            return (TService)provider.GetService(typeof(TService));
        }

        /// <summary>
        /// Returns the same instance so a call can be chained onto a constructor; the lifetime of
        /// the object then belongs to the shutdown service.
        /// </summary>
        internal static T DisposeOnShutdown<T>(this T disposable) where T : class, IDisposable
        {
            return ShutdownService.RegisterForDisposal(disposable);
        }

        /// <summary>
        /// Returns an ancestor node of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the document node to return.</typeparam>
        /// <returns>An ancestor node or <c>null</c>.</returns>
        internal static T GetAncestor<T>(this DocumentNode node) where T : DocumentNode
        {
            // Lookup goes through the node's context, so a node without a context fails here
            // rather than returning null.
            return node.Context.GetAncestor<T>();
        }

        /// <summary>
        /// Returns an ancestor node implementing the specified interface regardless of origin.
        /// </summary>
        /// <typeparam name="T">The type of the document node type to return.</typeparam>
        /// <returns>An ancestor node or <c>null</c>.</returns>
        internal static T GetAncestorInterface<T>(this DocumentNode node) where T : class, IDocumentNode
        {
            // Starts at the owner, not the node itself, and walks up until the root, whose owner
            // is null; the node's own type is never tested.
            for (var owner = node.NodeInternals.Owner; owner is not null; owner = owner.Owner)
            {
                if (owner is T t)
                {
                    // The first match wins, so with nested owners of the same interface the
                    // nearest one is returned.
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an ancestor node with given type or --- if the node itself is of that type --- the node itself.
        /// </summary>
        /// <typeparam name="T">The type of the document node to return.</typeparam>
        /// <returns>An ancestor with given type or the node itself, or <c>null</c>.</returns>
        internal static T GetAncestorOrSelf<T>(this DocumentNode node) where T : DocumentNode
        {
            // A node of type T is returned without consulting its context at all.
            return node as T ?? node.GetAncestor<T>();
        }

        /// <summary>
        /// Returns an ancestor node of a given type. Throws if ancestor is missing.
        /// </summary>
        /// <typeparam name="T">The type of the document node to return.</typeparam>
        /// <returns>An ancestor node.</returns>
        internal static T RequireAncestor<T>(this DocumentNode node) where T : DocumentNode
        {
            // Same lookup as GetAncestor; the only difference is that a missing ancestor becomes
            // an exception instead of null.
            T ancestor = node.Context.GetAncestor<T>();
            if (ancestor == null)
                throw ExceptionHelper.InvalidOperation("Could not get an ancestor of type " + typeof(T).Name + ".");

            return ancestor;
        }

        /// <summary> 
        /// Gets a service from the service provider. Throws if the service is missing.
        /// </summary> 
        /// <typeparam name="TService">The service type.</typeparam> 
        internal static TService RequireService<TService>(this IServiceProvider provider) where TService : class
        {
            // Null from the provider is the sole failure signal, so a service registered as null
            // cannot be told apart from a missing one.
            TService service = GetService<TService>(provider);
            if (service == null)
                throw ExceptionHelper.InvalidOperation("The service '{0}' is not available", typeof(TService).Name);

            return service;
        }

        /// <summary> 
        /// Gets a service from the service provider. Throws if the service is missing.
        /// </summary> 
        /// <typeparam name="TService">The service type.</typeparam> 
        internal static TService RequireService<TService>(this DocumentNode provider) where TService : class
        {
            // Resolves through the node's context rather than treating the node itself as a
            // provider.
            TService service = provider.Context.GetService<TService>();
            if (service == null)
                throw ExceptionHelper.InvalidOperation("The service '{0}' is not available", typeof(TService).Name);

            return service;
        }

        /// <summary>
        /// Services are fetched left to right and the first missing one throws, so later types are
        /// never resolved in that case.
        /// </summary>
        internal static (T1, T2) RequireServices<T1, T2>(this IServiceProvider sp) where T1 : class where T2 : class => (sp.RequireService<T1>(), sp.RequireService<T2>());
        internal static (T1, T2, T3) RequireServices<T1, T2, T3>(this IServiceProvider sp) where T1 : class where T2 : class where T3 : class => (sp.RequireService<T1>(), sp.RequireService<T2>(), sp.RequireService<T3>());
        internal static (T1, T2, T3, T4) RequireServices<T1, T2, T3, T4>(this IServiceProvider sp) where T1 : class where T2 : class where T3 : class where T4 : class => (sp.RequireService<T1>(), sp.RequireService<T2>(), sp.RequireService<T3>(), sp.RequireService<T4>());
        internal static (T1, T2, T3, T4, T5) RequireServices<T1, T2, T3, T4, T5>(this IServiceProvider sp) where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class => (sp.RequireService<T1>(), sp.RequireService<T2>(), sp.RequireService<T3>(), sp.RequireService<T4>(), sp.RequireService<T5>());
        internal static (T1, T2, T3, T4, T5, T6) RequireServices<T1, T2, T3, T4, T5, T6>(this IServiceProvider sp) where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class => (sp.RequireService<T1>(), sp.RequireService<T2>(), sp.RequireService<T3>(), sp.RequireService<T4>(), sp.RequireService<T5>(), sp.RequireService<T6>());
        internal static (T1, T2, T3, T4, T5, T6, T7) RequireServices<T1, T2, T3, T4, T5, T6, T7>(this IServiceProvider sp) where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class where T7 : class => (sp.RequireService<T1>(), sp.RequireService<T2>(), sp.RequireService<T3>(), sp.RequireService<T4>(), sp.RequireService<T5>(), sp.RequireService<T6>(), sp.RequireService<T7>());
        internal static (T1, T2, T3, T4, T5, T6, T7, T8) RequireServices<T1, T2, T3, T4, T5, T6, T7, T8>(this IServiceProvider sp) where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class where T7 : class where T8 : class => (sp.RequireService<T1>(), sp.RequireService<T2>(), sp.RequireService<T3>(), sp.RequireService<T4>(), sp.RequireService<T5>(), sp.RequireService<T6>(), sp.RequireService<T7>(), sp.RequireService<T8>());
        internal static (T1, T2, T3, T4, T5, T6, T7, T8, T9) RequireServices<T1, T2, T3, T4, T5, T6, T7, T8, T9>(this IServiceProvider sp) where T1 : class where T2 : class where T3 : class where T4 : class where T5 : class where T6 : class where T7 : class where T8 : class where T9 : class => (sp.RequireService<T1>(), sp.RequireService<T2>(), sp.RequireService<T3>(), sp.RequireService<T4>(), sp.RequireService<T5>(), sp.RequireService<T6>(), sp.RequireService<T7>(), sp.RequireService<T8>(), sp.RequireService<T9>());
    }
}
