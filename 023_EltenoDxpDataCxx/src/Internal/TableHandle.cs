using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A handle to a native table.
	/// </summary>
	internal sealed class TableHandle
	{
		/// <summary>
		/// The native table is never freed through this handle; its lifetime is managed by the
		/// native session.
		/// </summary>
		private readonly IntPtr pointer;

		public TableHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		/// <summary>
		/// Returns the address given to the constructor, unchecked.
		/// </summary>
		internal IntPtr Pointer { get { return this.pointer; } }
	}
}
