using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a native array writer.
	/// </summary>
	internal sealed class WriterHandle
	{
		/// <summary>
		/// The native writer is never freed through this handle; it lives only for the callback
		/// that hands it over.
		/// </summary>
		private readonly IntPtr pointer;

		public WriterHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		/// <summary>
		/// Returns the address given to the constructor, unchecked.
		/// </summary>
		internal IntPtr Pointer
		{
			get
			{
				return this.pointer;
			}
		}
	}
}
