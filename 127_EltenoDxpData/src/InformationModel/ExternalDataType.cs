using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Represents the types of external data that a data source can represent.
	/// </summary>
	[ApiVersion("3.1.0")]
	[PersistenceVersion(6, 0)]
	public enum ExternalDataType
	{
		/// <summary>
		/// The type of the column is not defined. 
		/// </summary>
		[ApiVersion("3.1.0")]
		Undefined,
		/// <summary>
		/// The data for the element is represented as a boolean value.
		/// </summary>
		[ApiVersion("3.1.0")]
		Boolean,
		/// <summary>
		/// The data for the element is represented as a string.
		/// </summary>
		[ApiVersion("3.1.0")]
		String,
		/// <summary>
		/// The data for the element is represented as an integer.
		/// </summary>
		[ApiVersion("3.1.0")]
		Integer,
		/// <summary>
		/// The data for the element is represented as a long integer.
		/// </summary>
		[ApiVersion("3.1.0")]
		LongInteger,
		/// <summary>
		/// The data for the element is represented as a real number.
		/// </summary>
		[ApiVersion("3.1.0")]
		Real,
		/// <summary>
		/// The data for the element is represented as a single real number.
		/// </summary>
		[ApiVersion("3.1.0")]
		SingleReal,
		/// <summary>
		/// The data for the element is represented as a currency.
		/// </summary>
		[ApiVersion("3.1.0")]
		Currency,
		/// <summary>
		/// The data for the element is represented as a date.
		/// </summary>
		[ApiVersion("3.1.0")]
		Date,
		/// <summary>
		/// The data for the element is represented as a time.
		/// </summary>
		[ApiVersion("3.1.0")]
		Time,
		/// <summary>
		/// The data for the element is represented as a date time.
		/// </summary>
		[ApiVersion("3.1.0")]
		DateTime,
		/// <summary>
		/// The data for the element is represented as a large string.
		/// </summary>
		[ApiVersion("3.1.0")]
		Clob,
		/// <summary>
		/// The data for the element is represented as a large byte array.
		/// </summary>
		[ApiVersion("3.1.0")]
		Blob
	}
}
