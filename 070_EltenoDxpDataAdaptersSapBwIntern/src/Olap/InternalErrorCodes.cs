/*
 * Collects negative integer codes for internal failures: missing or too many cubes, bad log level,
 * unknown query modes, and a missing connection handle.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap
{
	internal static class InternalErrorCodes
	{
		#region Public Fields

		internal const int MissingCube = -1;

		internal const int TooManyCubes = -2;

		internal const int IncorrectLogLevel = -3000;

		internal const int UnknownQueryInterface = -3001;

		internal const int UnknownQueryExecutionMode = -3002;

		internal const int MissingConnectionHandle = -5000;

		#endregion Public Fields
	}
}
