namespace Elteno.Dxp.Data.Access.Odbc
{
	internal abstract partial class ConnectionBase
	{
		/// <summary>
		/// Marks a visitor of connections; it implements IVisitor&lt;TConnection&gt; for each
		/// protocol level it handles.
		/// </summary>
		internal interface IVisitor
		{
		}
	}
}
