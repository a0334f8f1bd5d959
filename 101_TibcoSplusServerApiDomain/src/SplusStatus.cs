/*
 * Lists job states with explicit numbers that match the numeric status attribute read through
 * IntStatus. StringValue gives labels; SessionScheduled is 101 and has no label.
 */
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    public enum SplusStatus
    {
        [StringValue("Interrupted")] Interrupted = -2,
        [StringValue("Failed")] Failed = -1,
        [StringValue("Waiting")] Waiting = 0,
        [StringValue("Running")] Running = 1,
        [StringValue("Done")] Done = 2,
        [StringValue("DoneWithError")] DoneWithError = 3,
        [StringValue("Scheduled")] Scheduled = 100,
        SessionScheduled = Scheduled + 1
    }
}
