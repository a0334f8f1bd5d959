/*
 * An XML request that carries one job administration action, written as the "action" attribute of
 * the root element.
 */
using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    [XmlRoot]
    public class JobAdminRequest
    {
        [XmlAttribute("action")]
        public JobAdminAction Action {get; set;}
 
        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public JobAdminRequest() { }

        public JobAdminRequest(JobAdminAction action)
        {
            this.Action = action;
        }
    }
}
