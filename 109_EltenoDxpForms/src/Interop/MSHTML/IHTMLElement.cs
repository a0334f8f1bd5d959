using System.Runtime.InteropServices;

namespace Interop.MSHTML
{
	/// <summary>
	/// The MSHTML interface of an element of an MSHTML document. Only handed on by the interfaces beside it;
	/// none of its members is called, so none is declared.
	/// </summary>
	[ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLElement
	{
	}
}
