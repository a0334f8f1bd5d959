/*
 * Declares managed views of MSHTML COM interfaces. Each interface is bound to its interface ID by
 * Guid, and its members are reached through the dispatch IDs in DispId, with bodies supplied by
 * the runtime.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Interop.MSHTML
{
	[ComImport, Guid("3050F3DB-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLCurrentStyle
	{
		/// <summary>
		/// The value is marshaled as a VARIANT and comes back as a boxed object.
		/// </summary>
		[DispId(-2147418107)]
		object width
		{
			[DispId(-2147418107)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(-2147418106)]
		object height
		{
			[DispId(-2147418106)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}
	}
	/// <summary>
	/// DefaultMember names item, whose DispId 0 makes it the default member, so index access
	/// resolves to it.
	/// </summary>
	[ComImport, DefaultMember("item"), Guid("3050F29C-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLControlRange
	{
		/// <summary>
		/// Count of the elements reachable through item.
		/// </summary>
		[DispId(1005)]
		int length
		{
			[DispId(1005)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		IHTMLElement item([In] int index);
	}

	[ComImport, Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLDocument3
	{
		/// <summary>
		/// The id string is passed to COM as a BSTR.
		/// </summary>
		[DispId(1088)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		IHTMLElement getElementById([In][MarshalAs(UnmanagedType.BStr)] string v);
	}

	[ComImport, Guid("3050F1D8-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLBodyElement
	{
		[DispId(2013)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		IHTMLTxtRange createTextRange();
	}
}
