/*
 * Lets an imported data source resolve services through a wrapped provider. The public lookups
 * answer requests for ImportContext with this instance and forward everything else to the wrapped
 * provider. The internal lookups also try a DataManager held by that provider.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>Provides context to an <see cref="ImportedDataSource"/></summary>
#pragma warning disable 1591 // no comments available
	[ApiVersion("2.1.0")]
	public class ImportContext : IServiceProvider
	{
		private readonly System.IServiceProvider serviceProvider;

		internal ImportContext(IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider;
		}

		public PromptService PromptService
		{
			[ApiVersion("2.1.0")]
			get { return GetService<PromptService>(); }
		}

		public ParameterManager ParameterManager
		{
			[ApiVersion("2.1.0")]
			get { return GetService<ParameterManager>(); }
		}

		[ApiVersion("2.1.0")]
		public T GetService<T>() where T : class
		{
			return ((System.IServiceProvider)this).GetService<T>();
		}

		[ApiVersion("2.1.0")]
		public object GetService(Type serviceType)
		{
			// Requests for the context type are answered here rather than forwarded, so callers
			// get this same instance back.
			if (serviceType == typeof (ImportContext))
				return this;
			return serviceProvider.GetService(serviceType);
		}

		internal object GetServiceInternal(Type serviceType)
		{
			object svc = ServiceProvider.GetService(serviceType);
			if (svc != null)
				return svc;
			// Reached only when the wrapped provider returned null; the DataManager's own lookup
			// is tried next, and null results if it is absent.
			DataManager dManager = ServiceProvider.GetService<DataManager>();
			if (dManager != null)
				return ((System.IServiceProvider)dManager).GetService(serviceType);
			return null;
		}

		internal T GetServiceInternal<T>() where T:class
		{
			// A null result passes through the cast as null, but a non-null service that is not a
			// T throws InvalidCastException.
			return (T)GetServiceInternal(typeof (T));
		}

		internal IServiceProvider ServiceProvider
		{
			get { return serviceProvider; }
		}
#pragma warning restore 1591
	}
}
