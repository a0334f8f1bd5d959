namespace Elteno.Dxp.Web.Mods
{
	using System;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Provides a trigger and a means to modify a value.
	/// </summary>
	internal abstract class ModQueryContext : IDisposable
	{
		/// <summary>
		/// Retrieves the value.
		/// </summary>
		/// <returns> A value. </returns>
		public abstract JsonBundle Read();

		/// <summary>
		/// Retrieves a trigger.
		/// </summary>
		/// <returns> A trigger. </returns>
		public abstract Trigger GetTrigger();

		/// <summary>
		/// Sets the value.
		/// </summary>
		/// <param name="args"> The arguments to set.</param>
		public virtual void Modify(JsonBundle args)
		{
			// Contexts that do not override this are read-only, so any modify request on them
			// fails.
			throw ExceptionHelper.InvalidOperation("Modifier does not exist!");
		}

		/// <summary>
		/// Get a filter for an event in some key.
		/// </summary>
		/// <param name="key"> The key. </param>
		/// <returns> A filter. </returns>
		public virtual Func<bool> GetEventFilter(string key)
		{
			// By default every event passes the filter, whatever the key.
			return () => true;
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			// Standard dispose pattern; subclasses release resources by overriding Dispose(bool),
			// not this method.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases resources used by the context.
		/// </summary>
		/// <param name="disposing"> A value indicating whether to also dispose managed resources. </param>
		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
