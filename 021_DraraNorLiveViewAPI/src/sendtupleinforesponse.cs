using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// The server's answer to a send-tuple-info: the two stream schemas, or an error.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("send-tuple-info-response", Namespace="", IsNullable=false)]
    public class sendtupleinforesponse
    {
        [XmlElementAttribute("error")]
        public sendtupleerrortype error { get; set; }

        [XmlElementAttribute("target-schema-xml")]
        public schemaxmltype targetschemaxml { get; set; }

        [XmlElementAttribute("response-schema-xml")]
        public schemaxmltype responseschemaxml { get; set; }

    }
}
