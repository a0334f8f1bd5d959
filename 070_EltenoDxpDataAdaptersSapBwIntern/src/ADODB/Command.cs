namespace ADODB
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The ADO Command object; "new Command" creates the COM class CommandClass.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("986761E8-7269-4890-AA65-AD7C03697A6D")]
	[CoClass(typeof(CommandClass))]
	public interface Command : _Command
	{
	}
}
