using System;
using System.IO;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Thrown when a zip archive cannot be read: the data is no zip archive or is damaged.
	/// </summary>
	public class ZipException : IOException
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		/// <param name="message">What is wrong with the archive.</param>
		public ZipException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates the exception with a message and the error that caused it.
		/// </summary>
		/// <param name="message">What is wrong with the archive.</param>
		/// <param name="innerException">The cause.</param>
		public ZipException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
