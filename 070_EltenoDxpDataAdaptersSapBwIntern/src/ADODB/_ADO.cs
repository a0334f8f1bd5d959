namespace ADODB
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// Base interface of the ADO objects in the ADO type library; the part declares none of its
	/// members because no caller reads them.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("00000534-0000-0010-8000-00AA006D2EA4")]
	public interface _ADO
	{
	}
}
