/*
 * Stores services by type in a registry that can delegate lookups to a parent provider, forming a
 * chain from view level up to global level. Services are registered while the registry is open,
 * and CloseReadOnlyServices then closes the registry and its read-only services in registration
 * order. A shared reference count decides when the registry disposes its services: each holder
 * increases it and releases through Dispose, and ShutDownAndDispose waits a bounded time for other
 * holders before forcing disposal. Disposal runs over the services in reverse registration order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.AddIn;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Framework.Services
{
    internal class ServiceRegistry : ExtensionRegistry, IServiceProvider, IDisposableService, IDisposable
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ServiceRegistry));

        /// <summary>
        /// Maps a service type to its registration sequence number and implementation; the number
        /// orders closing and disposal, because dictionary enumeration order is not guaranteed.
        /// </summary>
        private readonly Dictionary<Type, Tuple<long, object>> registry = new Dictionary<Type, Tuple<long, object>>();
        private DisposeTracker disposeTracker;
        internal string sessionIdForDebugging;
        private readonly IServiceProvider parentProvider;
        private long sequenceNumber;
        /// <summary>
        /// Starts at 1 for the creator; 0 means disposed, and negative values come from releases
        /// after disposal.
        /// </summary>
        private int referenceCount;

        protected ServiceRegistry(IServiceProvider parentProvider)
        {
            disposeTracker = DisposeTrackerLog<ServiceRegistry>.CreateDisposeTracker();
            this.parentProvider = parentProvider;
            referenceCount = 1;
        }

        /// <summary>
        /// Destructor of the object.
        /// </summary>
        ~ServiceRegistry()
        {
            // A finalizer run only records a performance counter, since Dispose(false) does not
            // touch the registered services.
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledFramework();

            Dispose(false);
        }

        public void IncreaseReferenceCount()
        {
            Interlocked.Increment(ref referenceCount);

            if (TraceLogger.IsTraceEnabled(log))
                TraceLogger.TraceFormat(log, @"Reference increased for {0} to {1}", GetType(), referenceCount);
        }

        public void DecreaseReferenceCount()
        {
            // Releases one reference; the registry disposes only when this takes the count to
            // zero.
            Dispose();
        }

        public void Register<T>(T serviceImplementation) where T : class
        {
            Robustness.ValidateArgumentNotNull("serviceImplementation", serviceImplementation);
            ValidateModificationAllowed();
            // The key is the compile-time T, so Register<IServiceProvider>(this) and
            // Register(this) store the same object under two different types.
            RegisterService(typeof(T), serviceImplementation);
        }

        public void Dispose()
        {
            InternalDispose(false);
        }

        public object GetService(Type serviceType)
        {
            ValidateReadingAllowed();
            // A local registration shadows any registration of the same type in a parent registry.
            if (registry.TryGetValue(serviceType, out var registeredType))
            {
                var service = registeredType.Item2;
                if (service != null)
                {
                    return service;
                }
            }

            // Unresolved types walk up the parent chain; null comes back only when no level has
            // the type.
            if (parentProvider != null)
            {
                return parentProvider.GetService(serviceType);
            }

            return null;
        }

        internal void CloseReadOnlyServices()
        {
            // The registry itself is closed first, so services cannot be added while the read-only
            // services are being closed.
            CloseForModification();
            foreach (object service in GetRegisteredServicesOrderedBySequenceNumber())
            {
                var readOnlyService = service as ReadOnlyService;
                if (readOnlyService != null)
                {
                    readOnlyService.CloseForModification();
                }
            }
        }

        internal IList<object> GetRegisteredServicesOrderedBySequenceNumber()
        {
            var keyValuePairs = registry.Values.ToList();
            // Sorting by sequence number gives registration order; for example, services
            // registered 1, 2, 3 come back as 1, 2, 3 whatever order the dictionary holds them in.
            keyValuePairs.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            return keyValuePairs.Select(s => s.Item2).ToList();
        }

        internal void RegisterService(Type serviceType, object serviceImplementation)
        {
            Robustness.ValidateArgumentNotNull("serviceType", serviceType);
            Robustness.ValidateArgumentNotNull("serviceImplementation", serviceImplementation);
            ValidateModificationAllowed();
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log,
                    Localization.FormatInvariant("{0} <- {1}", GetType().FullName, serviceType.FullName));
            }
            // Checks the runtime type of the implementation, so registering a string under
            // IDisposable fails here with ArgumentException.
            if (!serviceType.IsAssignableFrom(serviceImplementation.GetType()))
                throw new ArgumentException(Localization.Format(
                    "Invalid service type. Service implementation of type '{0}' cannot be cast to the specified service type '{1}'.",
                    serviceImplementation.GetType().FullName, serviceType.FullName));

            // Duplicate keys are rejected rather than replaced, and ServiceRegistry itself may
            // never be used as a key.
            if (registry.ContainsKey(serviceType) || serviceType == typeof(ServiceRegistry))
                throw new ArgumentException(
                    Localization.Format("A service is already registered for type '{0}'.", serviceType.FullName));
            InternalAdd(serviceType, serviceImplementation);
        }

        private void InternalAdd(Type serviceType, object serviceImplementation)
        {
            // Pre-increment makes the first registration get 1; Interlocked keeps the numbers
            // unique even if called concurrently.
            var seqNumber = Interlocked.Increment(ref sequenceNumber);
            registry.Add(serviceType, new Tuple<long, object>(seqNumber, serviceImplementation));
        }

        internal void ShutDownAndDispose()
        {
            // The wait limit comes from settings in seconds; a value of 30 gives 30000 ms, polled
            // in 500 ms steps.
            int maxMillisecondsToWaitForReferences = Settings.Default.ServiceRegistryMaxShutDownTimeSec * 1000;
            var stopwatch = Stopwatch.StartNew();

            if (log.IsDebugEnabled)
            {
                log.DebugFormat(CultureInfo.InvariantCulture, @"Shutting down service {0} with {1} references.",
                    GetType(), referenceCount);
            }

            // Wait as long as there are other active references.
            while (true)
            {
                int currentReferenceCount = referenceCount;
                // One reference is the caller's own, so the wait ends when only that one remains;
                // for example a count of 3 waits until two holders release.
                if (currentReferenceCount <= 1)
                    break;

                if (stopwatch.ElapsedMilliseconds > maxMillisecondsToWaitForReferences)
                {
                    log.WarnFormat(CultureInfo.InvariantCulture,
                        @"Waited for {0:N1}s for all reference to {1} to be released, but there are still {2}. Continuing with shut down, this might result in some objects not being closed correct.",
                        stopwatch.ElapsedMilliseconds/1000d,
                        GetType(),
                        currentReferenceCount);
                    break;
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat(CultureInfo.InvariantCulture,
                        @"Waiting {0}ms for references to {1} to be released. Reference count {2}, time since last change in reference count {3:N1}s.",
                        500,
                        GetType(),
                        currentReferenceCount,
                        stopwatch.ElapsedMilliseconds / 1000d);
                }
                Thread.Sleep(500);
            }

            // Releases the caller's reference and disposes even if the timeout left other
            // references outstanding.
            InternalDispose(true);
        }

        private void InternalDispose(bool forceShutDown)
        {
            var referenceCountAfterDecrease = Interlocked.Decrement(ref referenceCount);
            // Interlocked makes concurrent releases each see a distinct result, so only one caller
            // observes the drop to zero; for example 2 becomes 1 with no disposal, and 1 becomes 0
            // with disposal.
            var mustDispose = referenceCountAfterDecrease == 0;

            if (mustDispose || forceShutDown)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat(CultureInfo.InvariantCulture, @"{0}Disposing {1}.",
                        forceShutDown && referenceCount > 0 ? "Forced " : string.Empty, GetType());
                }

                // Explicit disposal makes the finalizer unnecessary, so it is suppressed before
                // the services are released.
                GC.SuppressFinalize(this);
                Dispose(true);
            }
            else if (referenceCount < 0)
            {
                log.DebugFormat(@"Reference decreased (already disposed) for {0} to {1}", GetType(), referenceCount);
            }
            else
            {
                if (TraceLogger.IsTraceEnabled(log))
                    TraceLogger.TraceFormat(log, @"Reference decreased for {0} to {1}", GetType(), referenceCount);
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Reverse order disposes later services first, so services registered earlier are
                // still alive while later ones shut down.
                foreach (var service in GetRegisteredServicesOrderedBySequenceNumber().Reverse())
                {
                    // IDisposableService takes precedence; services with neither interface are
                    // left alone.
                    var disposableService = service as IDisposableService;
                    if (disposableService is not null)
                    {
                        ((IDisposable)disposableService).Dispose();
                    }
                    else
                    {
                        (service as IDisposableServiceForPublicServices)?.Dispose();
                    }
                }

                DisposeTracker.DisposeAndClear(ref disposeTracker);
            }
        }
    }
}
