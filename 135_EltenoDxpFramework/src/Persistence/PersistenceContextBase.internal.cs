using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Persistence context that encapsulates the context elements needed by the persistence process.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class PersistenceContextBase
	{
		private readonly IServiceProvider parentServiceProvider;
		private PersistenceContextState contextState;
		private IDictionary<string, object> properties;

		internal PersistenceContextBase(IServiceProvider parentServiceProvider, PersistenceContextBase oldContext = null)
		{
			this.parentServiceProvider = parentServiceProvider;
			// The new context shares the old context's dictionary instance, so extension
			// properties set through either are seen by both. If the old context had not created
			// one yet, each context creates its own on first use.
			this.properties = oldContext != null ? oldContext.properties : null;
		}

		/// <summary>
		/// Gets the <see cref="IServiceProvider"/> attached to this persistence context for the given load operation, if any.
		/// </summary>
		internal IServiceProvider ServiceProvider
		{
			get { return this.parentServiceProvider; }
		}

		/// <summary>
		/// Gets or sets the state of the persistence context.
		/// </summary>
		internal PersistenceContextState State
		{
			get { return this.contextState; }
			set { this.contextState = value; }
		}

		private IDictionary<string, object> Properties
		{
			get
			{
				if (this.properties == null)
				{
					// The dictionary is created on first access, so a context that never uses
					// extension properties allocates nothing.
					this.properties = new Dictionary<string, object>(3);
				}

				return this.properties;
			}
		}

		/// <summary>
		/// Gets an extension property with the given name.
		/// 
		/// Internal use only.
		/// </summary>
		/// <param name="context">The persistence context</param>
		/// <param name="propertyName">Name of the property to fetch a value for.</param>
		/// <returns>The property value, or <c>null</c> if no such property exists.</returns>
		internal static object GetProperty(PersistenceContextBase context, string propertyName)
		{
			// A null context throws NullReferenceException here rather than returning null.
			return context.GetProperty(propertyName);
		}

		/// <summary>
		/// Set an extension property with the given name.
		/// 
		/// Internal use only.
		/// </summary>
		/// <param name="context">The persistence context</param>
		/// <param name="propertyName">Name of the property to set.</param>
		/// <param name="propertyValue">The property value, or <c>null</c> if the property should be cleared.</param>
		internal static void SetProperty(StreamingContext context, string propertyName, object propertyValue)
		{
			// The cast throws InvalidCastException when context.Context is not a
			// PersistenceContextBase; a null Context fails on the next line.
			PersistenceContextBase target = (PersistenceContextBase) context.Context;
			target.SetProperty(propertyName, propertyValue);
		}

		/// <summary>
		/// Gets an extension property with the given name.
		/// </summary>
		/// <param name="propertyName">Name of the property to fetch a value for.</param>
		/// <returns>The property value, or <c>null</c> if no such property exists.</returns>
		internal object GetProperty(string propertyName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

			object value;
			// Even a read goes through Properties, so it creates the dictionary when there is none
			// yet.
			if (this.Properties.TryGetValue(propertyName, out value))
				return value;

			// A name stored with a null value and a name never set both return null.
			return null;
		}

		/// <summary>
		/// Set an extension property with the given name.
		/// </summary>
		/// <param name="propertyName">Name of the property to set.</param>
		/// <param name="propertyValue">The property value, or <c>null</c> if the property should be cleared.</param>
		internal void SetProperty(string propertyName, object propertyValue)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			// Assigning through the indexer overwrites any existing value. Setting null keeps the
			// key with a null value instead of removing it, which GetProperty reports the same way
			// as an absent name.
			this.Properties[propertyName] = propertyValue;
		}

		/// <summary>
		/// Gets the service of the given type from the attached service provider, if any.
		/// </summary>
		/// <typeparam name="T">The type of service to return.</typeparam>
		/// <returns>The service instance, or <c>null</c> if the service of that type is unavailable.</returns>
		internal T GetService<T>() where T : class
		{
			// Without a provider, every service lookup yields null rather than throwing.
			if (this.parentServiceProvider != null)
			{
				return this.parentServiceProvider.GetService<T>();
			}

			return null;
		}
	}
}
