using System;
using Elteno.Dxp.Internal;
using System.ComponentModel;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Thrown by Custom Expression when trying to map an unlimited amount of rows. 
	/// This exception is no longer used.
	/// </summary>
    [ApiVersion("2.0")]
	[System.Obsolete("This exception is no longer used.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Serializable]
	public sealed class MapToLargeException : Exception
	{
		/// <summary>
		/// Constructs a new instance of the MapToLargeException with the specified error message.
		/// This constructor is no longer used.
		/// </summary>
		/// <param name="message">The message that informs the reason for the error.</param>
		[ApiVersion("2.0")]
		[System.Obsolete("This exception is no longer used.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public MapToLargeException(string message) : base(message)
		{			
		}

		/// <summary>
		/// Constructs a new instance of the MapToLargeException, with default error message.
		/// This constructor is no longer used.
		/// </summary>
		[ApiVersion("2.0")]
		[System.Obsolete("This exception is no longer used.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public MapToLargeException() : base()
		{			
		}

		/// <summary>
		/// Constructs a new instance of the MapToLargeException.
		/// This constructor is no longer used.
		/// </summary>
		/// <param name="message">The message that informs the reason for the error.</param>
		/// <param name="innerException">Specifies the reason for the current MapToLargeException.</param>
		[ApiVersion("2.0")]
		[System.Obsolete("This exception is no longer used.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public MapToLargeException(string message, Exception innerException) :
			base(message, innerException)
		{			
		}

		/// <summary>
		/// Needed because the exception is marked Serializable, since the runtime rebuilds a
		/// serialized exception through this signature. It stays private because the type is
		/// sealed, and the runtime reaches it by reflection, so no caller needs it directly.
		/// </summary>
		private MapToLargeException(System.Runtime.Serialization.SerializationInfo info,
							System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

	}
}
