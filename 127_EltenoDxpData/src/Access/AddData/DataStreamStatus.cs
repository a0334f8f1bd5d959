/*
 * Lifecycle states of a data stream. Each of the build, start, stop and delete steps has an
 * in-progress state, a reached state and a failure state. The values are implicit, so inserting a
 * member shifts the numbers of every member after it.
 */
namespace Elteno.Dxp.Data.Access.AddData
{
	internal enum DataStreamStatus
	{
		Defined,
		Snapshotted,
		Building,
		Built,
		BuildFailure,
		Starting,
		StartFailure,
		Running,
		Stopping,
		StopFailure,
		Stopped,
		Deleting,
		DeleteFailure,
		Deleted
	}
}
