/*
 * Lists the ways notifications can be delivered: UDP callback, polling or comet callback.
 */
namespace Tibco.SplusServer.Api.Domain
{
	public enum NotificationType
	{
		UdpCallback,
		Polling,
		CometCallback
	}
}
