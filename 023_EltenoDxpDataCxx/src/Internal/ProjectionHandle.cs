using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A handle to a native cursor or a native count projection.
	/// </summary>
	internal sealed class ProjectionHandle
	{
		/// <summary>
		/// The native cursor or count projection is never freed through this handle; it only
		/// carries the pointer across calls.
		/// </summary>
		private readonly IntPtr pointer;

		public ProjectionHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		/// <summary>
		/// Returns the address given to the constructor, unchecked, so a zero pointer passes
		/// through unchanged.
		/// </summary>
		internal IntPtr Pointer { get { return this.pointer; } }
	}
}
