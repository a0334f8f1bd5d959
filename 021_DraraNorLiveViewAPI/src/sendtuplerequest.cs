using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Request to send one tuple, written as JSON, to a DraraNor input stream, and to wait up to
    /// responseWaitMillis for the tuple the response stream emits.
    /// </summary>
    [GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType=true)]
    [XmlRootAttribute("send-tuple-request", Namespace="", IsNullable=false)]
    public class sendtuplerequest
    {
        [XmlAttributeAttribute("draranor-server-uri")]
        public string draranorserveruri { get; set; }

        [XmlAttributeAttribute("target-input-stream-name")]
        public string targetinputstreamname { get; set; }

        [XmlAttributeAttribute("response-output-stream-name")]
        public string responseoutputstreamname { get; set; }

        [XmlAttributeAttribute("response-wait-millis")]
        public long responseWaitMillis { get; set; }

        [XmlIgnoreAttribute()]
        public bool responseWaitMillisSpecified { get; set; }

        [XmlElementAttribute("json-tuple")]
        public string jsontuple { get; set; }

    }
}
