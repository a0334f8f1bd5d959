using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	/// <summary>
	/// Describes that an error occurred while loading the file containing whatever it is Portfolio saves.
	/// </summary>
	/// <remarks>
	/// This class should only be used by Elteno internal classes.
	/// </remarks>
	[Serializable, DoNotUseOutsideAssembly]
	internal class UnreadableListsFileException : ListsException
	{
		/// <summary>
		/// Creates a new UnreadableListsFileException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public UnreadableListsFileException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Creates a new UnreadableListsFileException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		public UnreadableListsFileException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates a new UnreadableListsFileException instance.
		/// </summary>
		public UnreadableListsFileException()
		{
		}

		/// <summary>
		/// Creates a new UnreadableListsFileException instance using the given deserialization information
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected UnreadableListsFileException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
