/*
 * Describes who sent a monitoring message under the member names "@type", "webPlayerInstanceId",
 * "id" and "uri". The constructor fixes the type to "workerHost".
 */
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal class EventSender
    {
        public EventSender()
        {
            Type = "workerHost";
        }

        [DataMember(Name = "@type")]
        public string Type { get; private set; }

        [DataMember(Name = "webPlayerInstanceId")]
        public string WebPlayerInstanceId { get; set; }

        [DataMember(Name = "id")]
        public string ServiceId { get; set; }

        [DataMember(Name = "uri")]
        public string Uri { get; set; }
    }
}
