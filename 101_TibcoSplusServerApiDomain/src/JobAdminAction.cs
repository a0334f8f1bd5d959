/*
 * Lists the admin actions that can be applied to a job; Interrupt is the only one.
 */
namespace Tibco.SplusServer.Api.Domain
{
	public enum JobAdminAction
	{
		Interrupt
	}
}
