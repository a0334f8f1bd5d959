namespace ADODB
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The COM class behind Connection (ADODB.Connection); it exists only where ADO is installed.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("00000514-0000-0010-8000-00AA006D2EA4")]
	[ClassInterface(ClassInterfaceType.None)]
	public class ConnectionClass
	{
	}
}
