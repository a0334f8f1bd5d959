namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// A visitor of connections that handles every protocol level.
	/// </summary>
	internal interface IConnectionBaseVisitor :
		ConnectionBase.IVisitor<Connection100>,
		ConnectionBase.IVisitor<Connection200>,
		ConnectionBase.IVisitor<Connection300>,
		ConnectionBase.IVisitor<Connection380>
	{
	}
}
