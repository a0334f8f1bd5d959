namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Whether a data source name is defined for the current user or for the whole system.
	/// </summary>
	public enum DsnAccessLevel
	{
		User,
		System,
	}
}
