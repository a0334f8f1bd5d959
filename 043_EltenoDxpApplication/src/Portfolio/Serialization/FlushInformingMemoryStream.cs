using System;
using System.IO;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	/// <summary>
	/// A memory stream which notifies that a Flush has occurred
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class FlushInformingMemoryStream : MemoryStream
	{
		/// <summary>
		/// Raised after every Flush, including the Flush that a writer issues when it closes the
		/// stream.
		/// </summary>
		public event EventHandler Flushed;

		public override void Flush()
		{
			base.Flush();
			EventHandler handler = Flushed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
