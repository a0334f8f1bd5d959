using System;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents data for events raised when the document has changed.
	/// </summary>
    [ApiVersion("2.0")]
	public class DocumentChangedEventArgs : EventArgs
	{
        /// <summary>
        /// Only code inside this assembly can raise the event; callers outside only receive
        /// instances.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DocumentChangedEventArgs() {
        }

	}


}
