namespace Elteno.Dxp.Data
{
	using System;
	using System.ComponentModel;

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Constants to identify known data error codes.
	/// </summary>
	[ApiVersion("2.0")]
	[Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum DataErrorCodes
	{
		/// <summary>
		/// The error code indicates that a parse error has been encountered.
		/// </summary>
		[ApiVersion("2.0")]
		ParseError,

		/// <summary>
		///  The error code indicates that an argument error has been encountered.
		/// </summary>
		[ApiVersion("2.0")]
		ArgumentError,

		/// <summary>
		///  The error code indicates that a general error has been encountered.
		/// </summary>
		[ApiVersion("2.0")]
		GeneralError
	}
}
