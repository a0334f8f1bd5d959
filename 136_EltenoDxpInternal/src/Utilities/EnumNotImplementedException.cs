/*
 * Provides an exception whose message names an unhandled enum value and its type, optionally with
 * the function where it surfaced, and supports binary serialization.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Exception for enum values not implemented
	/// </summary>
	[Serializable]
	internal sealed class EnumNotImplementedException<TEnumType> : Exception where TEnumType : struct
	{
		/// <summary>
		/// Invariant culture keeps the message text the same regardless of the current thread
		/// culture.
		/// </summary>
		internal EnumNotImplementedException(TEnumType enumValue) : base(string.Format(CultureInfo.InvariantCulture, "The enumeration value '{0}' of type '{1}' not implemented.", enumValue.ToString(), typeof(TEnumType).ToString()))
		{
		}

		/// <summary>
		/// A null errorFunction is formatted as an empty string by string.Format.
		/// </summary>
		internal EnumNotImplementedException(TEnumType enumValue, string errorFunction) : base(string.Format(CultureInfo.InvariantCulture, "The enumeration value '{0}' of type '{1}' not implemented in '{2}'.", enumValue.ToString(), typeof(TEnumType).ToString(), errorFunction))
		{
		}

		/// <summary>
		/// Deserialization constructor that lets the [Serializable] exception be rebuilt from
		/// serialized data; private suffices because the class is sealed.
		/// </summary>
		private EnumNotImplementedException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
