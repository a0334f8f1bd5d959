/*
 * Lists the kinds of job change a notification message can report, with eUnspecified as the
 * default.
 */
namespace Tibco.SplusServer.Api.Domain
{
	public enum eNotificationMessageType
	{
		eUnspecified,
		eJobChanged,
		eJobStatusChanged,
		eJobProgressChanged,
		eJobLogChanged,
		eJobMonitoringUpdated
	}
}
