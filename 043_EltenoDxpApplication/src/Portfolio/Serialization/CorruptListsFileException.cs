using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	/// <summary>
	/// Indicates an issue loading the Serialization files for list and portfolios
	/// </summary>
	/// <remarks>
	/// This class should only be used by Elteno internal classes.
	/// </remarks>
	[Serializable, DoNotUseOutsideAssembly]
	internal class CorruptListsFileException : ListsException
	{
		/// <summary>
		/// Creates a new CorruptListsFileException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="innerException"></param>
		public CorruptListsFileException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Creates a new CorruptListsFileException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		public CorruptListsFileException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates a new CorruptListsFileException instance
		/// </summary>
		public CorruptListsFileException()
		{
		}

		/// <summary>
		/// Creates a new CorruptListsFileException instance using the given deserialization information
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected CorruptListsFileException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
