using System;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// A managed pointer to a reference counted native formatter. The reference is released when the handle is collected.
	/// </summary>
	internal sealed class FormatterHandle
	{
		private readonly IntPtr pointer;

		public FormatterHandle(IntPtr pointer)
		{
			this.pointer = pointer;
		}

		~FormatterHandle()
		{
			if (this.pointer != IntPtr.Zero)
			{
				NativeMethods.Instance.ReleaseFormatterRef(this.pointer);
			}
		}

		internal IntPtr Pointer
		{
			get
			{
				return this.pointer;
			}
		}
	}
}
