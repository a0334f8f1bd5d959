/*
 * States a job can be in: running, failed, canceled, complete or consumed.
 */
namespace Elteno.Dxp.Data.Access
{
	internal enum JobStatus
	{
		Running,
		Failed,
		Canceled,
		Complete,
		Consumed
	}
}
