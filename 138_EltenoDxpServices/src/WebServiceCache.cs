using System;
using System.Collections.Generic;
using System.Reflection;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.CommunicationUtilities;

using log4net;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// Represents the web service cache. This class is used search services for web service usage
	/// without the need for a fixed enum. Use <see cref="GetWebService{TServiceClass}"/> to receive a
	/// web service using .NET generics.
	/// </summary>
	[FriendVisible(true)]
	internal sealed class WebServiceCache
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(WebServiceCache));

		/// <summary>
		/// ThreadStatic: each thread gets its own registry, so a service client is created once per
		/// thread and type, and never shared across threads. A field initializer would run only on
		/// the first thread, so the getter creates the dictionary lazily instead.
		/// </summary>
		[ThreadStatic]
		private static Dictionary<Type, IWebService> registry;

		/// <summary>
		/// The cache instance whose clients the calling thread's registry currently holds.
		/// </summary>
		[ThreadStatic]
		private static WebServiceCache registryOwner;

		private readonly ServerInformation serverInformation;
		private readonly bool isEnabled;
		private readonly AttachmentServletConnection attachmentServletConnection;

		/// <summary>
		/// Creates a new instance of <see cref="WebServiceCache"/>.
		/// </summary>
		/// <param name="serverInformation">Describes the Elteno Analytics Server to work against.</param>
		[FriendVisible(true)]
		internal WebServiceCache(ServerInformation serverInformation)
		{
			this.serverInformation = serverInformation;
			if (serverInformation != null)
			{
				// Only created when server information exists; a disabled cache holds no
				// attachment connection.
				this.attachmentServletConnection = CreateAttachmentServletConnection();
				isEnabled = true;
			}
			else
			{
				isEnabled = false;
			}

			// Clears only the calling thread's registry, so that thread rebuilds clients against
			// the new server; registries on other threads keep the clients they already made.
			registry = null;
		}

		/// <summary>
		/// Gets the web service to use when communication with the Elteno.Server's
		/// AttachmentServiceServlet to upload and download files.
		/// </summary>
		public AttachmentServletConnection AttachmentServletConnection
		{
			get
			{
				// Callers must check IsEnabled first; a cache built with null server information
				// throws here.
				if (!isEnabled)
				{
					throw new InvalidOperationException("The web service cache is not enabled.");
				}
				return attachmentServletConnection;
			}
		}

		/// <summary>
		/// Gets a boolean value indicating if the web service cache is enabled.
		/// </summary>
		[FriendVisible(true)]
		internal bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
		}

		/// <summary>
		/// Gets the web service of the specified type.
		/// </summary>
		/// <typeparam name="TServiceClass">Type of web service client to get.</typeparam>
		/// <returns>Web service client of the requested type.</returns>
		public TServiceClass GetWebService<TServiceClass>() where TServiceClass : IWebService
		{
			if (!isEnabled)
			{
				throw new InvalidOperationException("The web service cache is not enabled.");
			}

			if (registry == null || !ReferenceEquals(registryOwner, this))
			{
				registry = new Dictionary<Type, IWebService>();
				registryOwner = this;
			}

			var serviceType = typeof(TServiceClass);
			IWebService service;
            // Cached on first request, so later calls on this thread for this cache return the
            // same instance.
            if (registry.ContainsKey(serviceType))
            {
                service = registry[serviceType];
            }
            else
            {
                service = CreateService(serviceType);
                registry.Add(serviceType, service);
            }

			return (TServiceClass)service;
		}
	
		/// <summary>
		/// Helper method for creating a specific web service implementation
		/// </summary>
		/// <param name="serviceType">Service to create</param>
		/// <returns>Created service</returns>
		private IWebService CreateService(Type serviceType)
		{
			// Service types must declare a constructor taking (WebServiceCache, ServerInformation)
			// in that order; the constructor may be non-public.
			var constructorDefinition = new Type[] { typeof(WebServiceCache), typeof(ServerInformation) };
			var constructor = serviceType.GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null,
				CallingConventions.HasThis,
				constructorDefinition,
				null);
			if (constructor != null)
			{
				// The 'as' cast yields null for a type that does not implement IWebService, and
				// that null would then be cached.
				var newService = constructor.Invoke(new object[] { this, serverInformation }) as IWebService;
                if (TraceLogger.IsTraceEnabled(Logger))
                {
                    TraceLogger.Trace(Logger, Localization.FormatInvariant("Created new service of type {0}", serviceType));
                }
				return newService;
			}
			else
			{
				// Thrown when the requested type lacks the (WebServiceCache, ServerInformation)
				// constructor; nothing is added to the registry then, so the next call fails the
				// same way.
				throw new ArgumentException(Localization.FormatInvariant("Type {0} does not contain a constructor taking a single parameter of type ServerInformation",
					serviceType));
			}
		}

		/// <summary>
		/// Helper method for creating a <see cref="AttachmentServletConnection"/>.
		/// </summary>
		/// <returns>Created <see cref="AttachmentServletConnection"/>.</returns>
		private AttachmentServletConnection CreateAttachmentServletConnection()
		{
			// AttachmentServletConnection is built from ServerInformation alone; if no such
			// constructor exists, Invoke is called on null and throws.
			var constructorDefinition = new Type[] { typeof(ServerInformation)};
			var constructor = typeof(AttachmentServletConnection).GetConstructor(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null,
				CallingConventions.HasThis,
				constructorDefinition,
				null);
			var newService = constructor.Invoke(new object[] { serverInformation }) as AttachmentServletConnection;
			TraceLogger.Trace(Logger, Localization.FormatInvariant("Created attachment servlet connection."));
			return newService;
		}
	}
}
