namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Takes the rows of a statement's result set: Initialize once with the column
	/// descriptions, then ReadRow after each successful fetch.
	/// </summary>
	internal interface IResultConsumer
	{
		void Initialize(IOdbcDriverManager driverManager, Handle statementHandle, ColDesc[] descriptors);

		void ReadRow();
	}
}
