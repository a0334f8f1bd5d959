using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Elteno.Dxp.Internal.Diagnostics;


namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Since some handles will do it themselves - this keeps track of whether we, the owner,
	/// have cleared it up then dispose will be safe to call and not do double frees
	/// </summary>
	/// <remarks>
	/// No client access to this class.</remarks>
	internal class DisposableWeakReference : IDisposable
	{
		/// <summary>
		/// Handle to the GCHandle
		/// </summary>
		private volatile IntPtr handle;

		#region Constructors

		// These weak references pop up in the object model where ever its not ok to keep global strong references
		// which report memory leaks. Its also useful in off-thread code where disposing of objects with affinity 
		// to the main thread can cause AppVerifier to report Stop() errors from the CLR.
		//
		// Whatever this, you need to call Dispose() to release the unmanaged handle.

		/// <summary>Weak reference constructor.</summary>
		[SecuritySafeCritical]
		public DisposableWeakReference(object target)
		{
			// A weak handle does not keep target alive; the handle must be freed by Dispose or the
			// finalizer.
			this.handle = GCHandle.ToIntPtr(GCHandle.Alloc(target, GCHandleType.Weak));
		}

		#endregion

		/// <summary>
		/// Cleanup
		/// </summary>
		~DisposableWeakReference()
		{
			CorePerformanceCounters.DocumentModelFramework.FinalizerCalledDisposableWeakReference();
			// release the gcroot so that the memory can be reclaimed
			this.Dispose();
		}

		/// <summary>
		/// Free weak reference unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			IntPtr committedHandle = this.handle;
			// The compare-exchange lets only one caller, including the finalizer thread, take the
			// handle, so it is freed once.
			if (committedHandle != IntPtr.Zero && Interlocked.CompareExchange(ref this.handle, IntPtr.Zero, committedHandle) == committedHandle)
			{
				try
				{
					GCHandle h = GCHandle.FromIntPtr(committedHandle);
					if (h.IsAllocated)
					{
						h.Free();
					}
				} 
				catch (Exception) 
				{
				}
			}

			// Runs even when the handle was already freed, so the finalizer is always suppressed
			// after an explicit Dispose.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns true if alive.
		/// </summary>
		public bool IsAlive
		{
			get
			{
				// The handle is read once into a local so a concurrent Dispose cannot change it
				// between the check and the use.
				IntPtr committedHandle = this.handle;
				if (committedHandle != IntPtr.Zero)
				{
					return GCHandle.FromIntPtr(committedHandle).IsAllocated;
				}
				return false;
			}
		}

		/// <summary>
		/// Tries to get the target if alive.
		/// </summary>
		public object Target
		{
			get
			{
				IntPtr committedHandle = this.handle;
				if (committedHandle != IntPtr.Zero)
				{
					try 
					{
						GCHandle gcHandle = GCHandle.FromIntPtr(committedHandle);
						if (gcHandle.IsAllocated) 
						{ 
							// Null once the target has been collected, even though the handle is
							// still allocated.
							return gcHandle.Target; 
						}
					}
					catch (Exception)
					{
					}
				}

				return null;
			}
		}
	}
}
