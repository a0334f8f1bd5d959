/*
 * A callback that receives one NotificationMessage each time it is invoked.
 */
namespace Tibco.SplusServer.Api.Domain
{
	public delegate void NotificationListener(NotificationMessage message);
}
