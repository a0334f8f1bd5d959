/*
 * Generic exception for an enum value that code has no case for, such as the default branch of the
 * data-protection scope switch; its message names the value and the enum type.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Report that an enum was not supported.
	/// </summary>
	[Serializable]
	[FriendVisible(true)]
	sealed class EnumNotImplementedException<TEnumType> : Exception
		where TEnumType : struct
	{
		/// <summary>
		/// The message uses the invariant culture, so an unmapped ApplicationType value 5 yields
		/// "The enumeration value '5' of type '…ApplicationType' not implemented."
		/// </summary>
		[FriendVisible(true)]
		internal EnumNotImplementedException(TEnumType enumValue) 
			:
			base(string.Format(CultureInfo.InvariantCulture, "The enumeration value '{0}' of type '{1}' not implemented.", enumValue.ToString(), typeof(TEnumType).ToString()))
		{
		}

		[FriendVisible(true)]
		internal EnumNotImplementedException(TEnumType enumValue, string errorFunction)
			:
			base(string.Format(CultureInfo.InvariantCulture, "The enumeration value '{0}' of type '{1}' not implemented in '{2}'.", enumValue.ToString(), typeof(TEnumType).ToString(), errorFunction))
		{
		}

		/// <summary>
		/// Lets serialization rebuild the exception from stored data.
		/// </summary>
		EnumNotImplementedException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
