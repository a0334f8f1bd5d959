using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
	/// <summary>
	/// Answers SQLGetInfo items; Undefined where the source has no answer for an item.
	/// </summary>
	internal interface IInfoProvider
	{
		Optional<bool> GetInfoBool(InfoType infotype);

		Optional<int> GetInfoInt(InfoType infotype);

		Optional<string> GetInfoString(InfoType infotype);
	}
}
