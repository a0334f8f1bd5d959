using System;
using System.Runtime.InteropServices;
using CultureInfo = System.Globalization.CultureInfo;

namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Represents the sql state codes defined in chapter 2 of the standard.
	/// </summary>
	[Serializable]
	struct SqlState
	{
		// Rules for code structure:
		// 1. Exactly 5 characters
		// 2. Only digits or upper-case letters
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.U2)]
		private char[] code;

		/// <summary>
		/// All zeros, also used as the template that Category overwrites.
		/// </summary>
		public const string State00000 = "00000";

		public const string State01000 = "01000";

		/// <summary>
		/// Cursor operation conflict.
		/// </summary>
		public const string State01001 = "01001";

		/// <summary>
		/// Disconnect error.
		/// </summary>
		public const string State01002 = "01002";

		public const string State01003 = "01003";

		public const string State01004 = "01004";
		public const string State01006 = "01006";
		public const string State01007 = "01007";
		public const string State01S00 = "01S00";
		public const string State01S01 = "01S01";
		public const string State01S02 = "01S02";
		public const string State01S06 = "01S06";
		public const string State01S07 = "01S07";
		public const string State01S08 = "01S08";
		public const string State01S09 = "01S09";
		public const string State07000 = "07000";
		public const string State07001 = "07001";
		public const string State07002 = "07002";
		public const string State07005 = "07005";
		public const string State07006 = "07006";
		public const string State07009 = "07009";
		public const string State07S01 = "07S01";
		public const string State08001 = "08001";
		public const string State08002 = "08002";
		public const string State08003 = "08003";
		public const string State08004 = "08004";
		public const string State08007 = "08007";
		public const string State08S01 = "08S01";
		public const string State21S01 = "21S01";
		public const string State21S02 = "21S02";
		public const string State22001 = "22001";
		public const string State22002 = "22002";
		public const string State22003 = "22003";

		/// <summary>
		/// A provider-specific value in a datetime field was not valid. For example, the month
		/// component may have been out of the range of 1-12.
		/// </summary>
		public const string State22007 = "22007";

		public const string State22008 = "22008";
		public const string State22012 = "22012";
		public const string State22015 = "22015";

		public const string State22018 = "22018";

		/// <summary>
		/// An escape character in a pattern value was invalid.
		/// </summary>
		public const string State22019 = "22019";

		public const string State22025 = "22025";
		public const string State22026 = "22026";
		public const string State23000 = "23000";
		public const string State24000 = "24000";
		public const string State25000 = "25000";
		public const string State25S01 = "25S01";
		public const string State25S02 = "25S02";
		public const string State25S03 = "25S03";
		public const string State28000 = "28000";
		public const string State34000 = "34000";
		public const string State3C000 = "3C000";
		public const string State3D000 = "3D000";
		public const string State3F000 = "3F000";
		public const string State40001 = "40001";
		public const string State40002 = "40002";
		public const string State40003 = "40003";
		public const string State42000 = "42000";
		public const string State42S01 = "42S01";
		public const string State42S02 = "42S02";
		public const string State42S11 = "42S11";
		public const string State42S12 = "42S12";
		public const string State42S21 = "42S21";
		public const string State42S22 = "42S22";
		public const string State44000 = "44000";
		public const string StateHY000 = "HY000";

		/// <summary>
		/// Memory allocation failure.
		/// </summary>
		public const string StateHY001 = "HY001";

		/// <summary>
		/// Invalid application buffer type.
		/// </summary>
		public const string StateHY003 = "HY003";

		/// <summary>
		/// Invalid SQL data type.
		/// </summary>
		public const string StateHY004 = "HY004";

		/// <summary>
		/// Associated statement is not prepared.
		/// </summary>
		public const string StateHY007 = "HY007";

		public const string StateHY008 = "HY008";
		public const string StateHY009 = "HY009";
		public const string StateHY010 = "HY010";
		public const string StateHY011 = "HY011";
		public const string StateHY012 = "HY012";
		public const string StateHY013 = "HY013";
		public const string StateHY014 = "HY014";
		public const string StateHY015 = "HY015";
		public const string StateHY016 = "HY016";
		public const string StateHY017 = "HY017";
		public const string StateHY018 = "HY018";
		public const string StateHY019 = "HY019";
		public const string StateHY020 = "HY020";
		public const string StateHY021 = "HY021";

		/// <summary>
		/// Invalid attribute value.
		/// </summary>
		public const string StateHY024 = "HY024";

		public const string StateHY090 = "HY090";

		/// <summary>
		/// Invalid descriptor field identifier
		/// </summary>
		public const string StateHY091 = "HY091";

		/// <summary>
		/// Invalid attribute/option identifier.
		/// </summary>
		public const string StateHY092 = "HY092";

		/// <summary>
		/// Function type out of range.
		/// </summary>
		public const string StateHY095 = "HY095";

		public const string StateHY096 = "HY096";

		public const string StateHY097 = "HY097";

		public const string StateHY098 = "HY098";
		public const string StateHY099 = "HY099";
		public const string StateHY100 = "HY100";

		public const string StateHY101 = "HY101";

		public const string StateHY103 = "HY103";
		public const string StateHY104 = "HY104";
		public const string StateHY105 = "HY105";
		public const string StateHY106 = "HY106";
		public const string StateHY107 = "HY107";

		/// <summary>
		/// Invalid cursor position.
		/// </summary>
		public const string StateHY109 = "HY109";

		/// <summary>
		/// Invalid driver completion.
		/// </summary>
		public const string StateHY110 = "HY110";

		public const string StateHY111 = "HY111";

		/// <summary>
		/// Optional feature not implemented.
		/// </summary>
		public const string StateHYC00 = "HYC00";
		public const string StateHYT00 = "HYT00";
		public const string StateHYT01 = "HYT01";
		public const string StateIM001 = "IM001";
		public const string StateIM002 = "IM002";
		public const string StateIM003 = "IM003";
		public const string StateIM004 = "IM004";
		public const string StateIM005 = "IM005";
		public const string StateIM006 = "IM006";
		public const string StateIM007 = "IM007";
		public const string StateIM008 = "IM008";
		public const string StateIM009 = "IM009";
		public const string StateIM010 = "IM010";
		public const string StateIM011 = "IM011";
		public const string StateIM012 = "IM012";
		public const string StateIM013 = "IM013";
		public const string StateIM014 = "IM014";
		public const string StateIM015 = "IM015";

		/// <summary>
		/// Builds a new string from the array on every call; it needs a non-null array.
		/// </summary>
		public static implicit operator string(SqlState state)
		{
			return new string(state.code);
		}

		/// <summary>
		/// Only the length is checked; the letter and digit rule above is not enforced, and a null
		/// string throws NullReferenceException instead of InvalidCastException.
		/// </summary>
		public static implicit operator SqlState(string state)
		{
			if (state.Length != 5)
			{
				throw new InvalidCastException("SqlState must consist of 5 characters");
			}

			// ToCharArray gives this value its own array, so writing to it never changes the
			// source string.
			return new SqlState() { code = state.ToCharArray() };
		}

		public override string ToString()
		{
			return new string(code);
		}

		/// <summary>
		/// The five characters start as '\0' and are meant to be filled in later, for example by
		/// unmanaged code through the fixed five-element array.
		/// </summary>
		internal static SqlState AllocNew()
		{
			return new SqlState() { code = new char[5] };
		}

		/// <summary>
		/// Convenience method to get the same state code with only
		/// level and class code left. All others are padded with zeros.
		/// </summary>
		internal SqlState Category()
		{
			// The cast makes a new array, so the writes below never touch this value or the shared
			// constant.
			SqlState r = (SqlState)State00000;
			// For example, "42S22" becomes "42000" and "HYT01" becomes "HY000".
			r.code[0] = this.code[0];
			r.code[1] = this.code[1];
			r.code[2] = '0';
			r.code[3] = '0';
			r.code[4] = '0';
			return r;
		}

		/// <summary>
		/// Returns the standards documentation text for this sql state
		/// code.
		/// <para>
		/// The message returned will be the actual message from the
		/// standard with all paramater substitutions replaced by
		/// zero-based string.Format-type parameters.</para>
		/// </summary>
		/// <param name="message"> The string that will contain the message, if found </param>
		/// <returns>
		/// True if a message was found, or false otherwise. In the
		/// latter case, out parameter message is undefined.
		/// </returns>
		internal bool StandardMessage(out string message)
		{
			// The resource key is "SqlState" followed by the five-character code, for example
			// "SqlState22012", and it is always looked up in the invariant culture; a missing key
			// gives null, so false is returned.
			message = SqlStateMessages_Generated.ResourceManager.GetString("SqlState" + this, CultureInfo.InvariantCulture);
			return message != null;
		}
	}
}
