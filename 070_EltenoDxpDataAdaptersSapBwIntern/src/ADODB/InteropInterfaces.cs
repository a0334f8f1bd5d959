namespace ADODB
{
#pragma warning disable 1591

	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Collections;
	using System.Reflection;

	/// <summary>
	/// ComImport makes the runtime treat this as an existing COM interface identified by the GUID,
	/// and DefaultMember makes Parameters the default property, matching its DispId 0.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("00001508-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("Parameters")]
	public interface Command15 : _ADO
	{
		[DispId(0)]
		Parameters Parameters
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}

	[ComImportAttribute()]
	[GuidAttribute("0000154E-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("Parameters")]
	public interface Command25 : Command15
	{
		[DispId(0)]
		new Parameters Parameters
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}

	[ComImportAttribute()]
	[GuidAttribute("00001515-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("ConnectionString")]
	public interface Connection15 : _ADO
	{
		/// <summary>
		/// ConnectionString carries DispId 0, so it is this interface's default property, and
		/// _Connection redeclares it with new.
		/// </summary>
		[DispId(0)]
		string ConnectionString
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}
	}

	[ComImportAttribute()]
	[GuidAttribute("00000500-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("Description")]
	public interface Error
	{
		[DispId(0)]
		string Description
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}

	[ComImportAttribute()]
	[GuidAttribute("00001569-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("Value")]
	public interface Field : Field20
	{
		[DispId(1100)]
		string Name
		{
			[DispId(1100)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)] get;
		}

		[DispId(1102)]
		DataTypeEnum Type
		{
			[DispId(1102)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(1102)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		/// <summary>
		/// Redeclares Field20.Value with new, and both map to DispId 0, so either view reaches the
		/// same COM property, with values travelling as VARIANTs.
		/// </summary>
		[DispId(0)]
		new object Value
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}
	}

	[ComImportAttribute()]
	[GuidAttribute("0000154C-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("Value")]
	public interface Field20 : _ADO
	{
		[DispId(0)]
		object Value
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}
	}

	[ComImportAttribute()]
	[GuidAttribute("00001564-0000-0010-8000-00AA006D2EA4")]
	public interface Fields : Fields20
	{
		/// <summary>
		/// DispId -4 is the COM enumerator member, and the custom marshaler wraps the returned
		/// IEnumVARIANT as an IEnumerator so foreach over Fields yields items.
		/// </summary>
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new IEnumerator GetEnumerator();

		/// <summary>
		/// The index travels as a VARIANT, so ADO accepts either a field name or an ordinal
		/// position.
		/// </summary>
		[DispId(0)]
		new Field this[[In, MarshalAs(UnmanagedType.Struct)] object Index]
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}

	[ComImportAttribute()]
	[GuidAttribute("986761E8-7269-4890-AA65-AD7C03697A6D")]
	[DefaultMemberAttribute("Parameters")]
	public interface _Command : Command25
	{
		/// <summary>
		/// ActiveConnection must refer to an open connection before Execute runs the command.
		/// </summary>
		[DispId(1)]
		Connection ActiveConnection
		{
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(1)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(2)]
		string CommandText
		{
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(2)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		/// <summary>
		/// Execute returns a Recordset. RecordsAffected is written back by the provider, Parameters
		/// may carry argument values as a VARIANT, and callers that omit Options pass -1.
		/// </summary>
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		Recordset Execute([Optional][MarshalAs(UnmanagedType.Struct)] out object RecordsAffected, [In, Optional][MarshalAs(UnmanagedType.Struct)] ref object Parameters, [In]int Options = -1);

		[DispId(0)]
		new Parameters Parameters
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Cancel();
	}

	[ComImportAttribute()]
	[GuidAttribute("00001550-0000-0010-8000-00AA006D2EA4")]
	[DefaultMemberAttribute("ConnectionString")]
	public interface _Connection : Connection15
	{
		[DispId(0)]
		new string ConnectionString
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		/// <summary>
		/// ConnectionTimeout is measured in whole seconds and only takes effect when set before
		/// Open.
		/// </summary>
		[DispId(3)]
		int ConnectionTimeout
		{
			[DispId(3)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;

			[DispId(3)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Close();

		/// <summary>
		/// Open takes a connection string, user ID, password and options, and any omitted argument
		/// falls back to the default declared here.
		/// </summary>
		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Open([In, MarshalAs(UnmanagedType.BStr)] string ConnectionString = "",
									[In, MarshalAs(UnmanagedType.BStr)] string UserID = "",
									[In, MarshalAs(UnmanagedType.BStr)] string Password = "",
									[In]int Options = -1);

		/// <summary>
		/// State is returned as a plain int rather than an enum, so callers compare it against ADO
		/// object state values themselves.
		/// </summary>
		[DispId(18)]
		int State
		{
			[DispId(18)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		/// <summary>
		/// OpenSchema returns the schema rowset chosen by the SchemaEnum value. Restrictions,
		/// usually a VARIANT array, narrows the rows, and SchemaID is needed only for
		/// provider-specific schemas.
		/// </summary>
		[DispId(19)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		Recordset OpenSchema([In] SchemaEnum Schema, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Restrictions, [In][Optional][MarshalAs(UnmanagedType.Struct)] object SchemaID);
	}
#pragma warning restore 1591
}
