namespace ADODB
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// The ADO Connection object; "new Connection" creates the COM class ConnectionClass, and
	/// AdodbConnectionPool creates the same class from its CLSID.
	/// </summary>
	[ComImportAttribute()]
	[GuidAttribute("00001550-0000-0010-8000-00AA006D2EA4")]
	[CoClass(typeof(ConnectionClass))]
	public interface Connection : _Connection
	{
	}
}
