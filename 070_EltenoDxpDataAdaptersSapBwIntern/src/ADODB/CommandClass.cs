namespace ADODB
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The COM class behind Command (ADODB.Command); it exists only where ADO is installed.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("00000507-0000-0010-8000-00AA006D2EA4")]
	[ClassInterface(ClassInterfaceType.None)]
	public class CommandClass
	{
	}
}
