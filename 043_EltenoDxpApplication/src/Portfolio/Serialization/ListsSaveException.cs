using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Portfolio.Serialization
{
	/// <summary>
	/// Thrown when saving the lists fails. It keeps the standard exception constructors, including
	/// the serialization constructor required for a [Serializable] exception.
	/// </summary>
	[Serializable]
	internal class ListsSaveException : ListsException
	{
		/// <summary>
		/// Creates a new ListsSaveException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		public ListsSaveException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Creates a new ListsSaveException instance using the specified <paramref name="message"/>.
		/// </summary>
		/// <param name="message"></param>
		public ListsSaveException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates a new ListsSaveException instance.
		/// </summary>
		public ListsSaveException()
		{
		}

		/// <summary>
		/// Creates a new ListsSaveException instance using the given deserialization information
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected ListsSaveException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
