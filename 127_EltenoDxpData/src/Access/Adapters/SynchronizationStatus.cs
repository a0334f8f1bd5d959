/*
 * Outcome of a synchronization: either success or one of two named kinds of failure.
 */
namespace Elteno.Dxp.Data.Access.Adapters
{
	internal enum SynchronizationStatus
	{
		Ok,
		NoAccess,
		ConnectorTypeMismatch
	}
}
