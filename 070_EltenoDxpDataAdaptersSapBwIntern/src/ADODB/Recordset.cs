namespace ADODB
{
	using System.Runtime.CompilerServices;
	using System.Reflection;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The ADO Recordset as the ODBO provider reads it: forward only, field by field.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("00001556-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("Fields")]
	public interface Recordset : _ADO
	{
		/// <summary>
		/// True once MoveNext has gone past the last record, or at once for an empty recordset.
		/// </summary>
		[DispId(1006)]
		bool EOF
		{
			[DispId(1006)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(0)]
		Fields Fields
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(1018)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void MoveNext();
	}
}
