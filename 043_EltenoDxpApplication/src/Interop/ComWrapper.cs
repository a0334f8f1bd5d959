using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Interop
{
	/// <summary>
	/// Class used to wrap COM-objects in managed objects.
	/// </summary>
	[ApiVersion("2.0")]
	[ApiExtendable]
	public class ComWrapper:IDisposable 
	{
		private object implementation;
		private DisposeTracker disposeTracker = DisposeTrackerLog<ComWrapper>.CreateDisposeTracker();

		/// <summary>
		/// Makes an object that is returned from an COM object
		/// available as a .NET object. Do not use, for internal use only.
		/// </summary>
		/// <param name="implementation">The object to wrap.</param>
		[ApiVersion("2.0")]
		public ComWrapper(object implementation)
		{
			if (implementation == null)
			{
				throw new ArgumentNullException("implementation");
			}

			// Only runtime-callable COM wrappers are accepted, because Dispose later passes the
			// object to ComHelper.Release and probes it for a COM member named Dispose.
			if (!implementation.GetType().IsCOMObject)
			{
				throw new InvalidCastException("Wrapper only supports COM-objects.");
			}

			this.implementation = implementation;
		}

        /// <summary>
        /// Disposes the contents of this wrapped COM object, and removes any reference to it.
        /// </summary>
        [ApiVersion("2.0")]
        public void Dispose()
		{
			// Dispose is idempotent: once implementation is null, later calls do nothing.
			if (!IsDisposed())
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}
        /// <summary>
        /// Disposes the contents of this wrapped COM object, and removes any reference to it.
        /// </summary>
        [ApiVersion("2.0")]
        protected virtual void Dispose(Boolean disposing)
		{
            // If disposing is true, dispose all managed and unmanaged resources.
            if (disposing)
			{
                DisposeTracker.DisposeAndClear(ref disposeTracker);

				// This has to run before implementation is set to null, because Wrapped throws
				// ObjectDisposedException after that. The object's own Dispose is called only when
				// it exposes a member of that name.
				if (ComHelper.HasMember(this.Wrapped,"Dispose"))
					ComHelper.InvokeMethod(Wrapped, "Dispose");
				ComHelper.Release(implementation);
				implementation = null;
			}
		}

        /// <summary>
        /// Returns if this wrapped COM object has been disposed or not.
        /// </summary>
        [ApiVersion("2.0")]
        protected Boolean IsDisposed()
		{
			// Implementation doubles as the disposed flag. The constructor never accepts null, so
			// null always means disposed.
			return (implementation == null);
		}

        /// <summary>
        /// Returns the wrapped object, or throws an exception if this object has been disposed.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If the wrapped object has been disposed.</exception>
        protected object Wrapped
		{
            [ApiVersion("2.0")]
            get
            {
				if (this.IsDisposed())
					throw new ObjectDisposedException(this.GetType().FullName);

				return this.implementation;
			}
		}

        /// <summary>
        /// Invoke a method on the wrapped object.
        /// </summary>
        /// <param name="methodName">The name of the method to invoke.</param>
        /// <param name="arguments">The arguments to invoke the method with.</param>
        /// <returns>the result of the method call.</returns>
        [ApiVersion("2.0")]
        protected object InvokeMethod(string methodName, params object[] arguments)
		{
			// Going through Wrapped makes calls after Dispose throw ObjectDisposedException
			// instead of reaching a released object.
			return ComHelper.InvokeMethod(Wrapped, methodName, arguments);
        }
    }
}
