using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// Handle to native settings when writing a native table.
	/// </summary>
	/// <remarks>
	/// This handle currently does nothing but is preserved for possible future use.
	/// </remarks>
	internal sealed class WriteTableSettingsHandle
	{
		/// <summary>
		/// Kept only to carry the native settings pointer across calls; nothing is freed through
		/// it.
		/// </summary>
		private readonly IntPtr pointer;

		public WriteTableSettingsHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		/// <summary>
		/// Returns the address given to the constructor, unchecked.
		/// </summary>
		internal IntPtr Pointer { get { return this.pointer; } }
	}
}
