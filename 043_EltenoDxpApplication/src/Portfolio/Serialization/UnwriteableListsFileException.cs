using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	/// <summary>
	/// Describes that an error occurred while saving the Portfolio file
	/// </summary>
	/// <remarks>
	/// This class should only be used by Elteno internal classes.
	/// </remarks>
	[Serializable, DoNotUseOutsideAssembly]
	internal class UnwriteableListsFileException : ListsException
	{
		/// <summary>
		/// Creates a new UnwriteableListsFileException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public UnwriteableListsFileException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Creates a new UnwriteableListsFileException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		public UnwriteableListsFileException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates a new UnwriteableListsFileException instance.
		/// </summary>
		public UnwriteableListsFileException()
		{
		}

		/// <summary>
		/// Creates a new UnwriteableListsFileException instance using the given deserialization information
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected UnwriteableListsFileException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
