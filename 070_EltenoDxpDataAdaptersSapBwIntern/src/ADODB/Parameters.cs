namespace ADODB
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The ADO Parameters collection of a command; only named as the type of Command.Parameters.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("0000050D-0000-0010-8000-00AA006D2EA4")]
	public interface Parameters
	{
	}
}
